namespace Launcher
{
    /// <summary>
    /// The resource keys the code looks up in Application.Current.Resources, read through the
    /// same hidden-string calls as at the lookups. EvderiaControlsCss.xaml keys its entries with
    /// these (x:Static), so each lookup finds its entry whatever the string table holds.
    /// </summary>
    public static class ResourceKeys
    {
        /// <summary>Product not installed, or no state (Product.UpdateStatus, ApplyState).</summary>
        public static readonly string StatusNotInstalled = ResourceStrings.GetString(-489429511);

        /// <summary>Up to date (Product) and a read message (MessageItemViewModel).</summary>
        public static readonly string StatusCurrent = ResourceStrings.GetString(-489432390);

        /// <summary>Update or rollback available (Product) and an unread message.</summary>
        public static readonly string StatusAttention = ResourceStrings.GetString(-489432401);

        public static readonly string StatusInProgress = ResourceStrings.GetString(-489550885);

        public static readonly string StatusQueued = ResourceStrings.GetString(-489550942);

        /// <summary>ProductViewModel.IconSource.</summary>
        public static readonly string ProductIcon = ResourceStrings.GetString(-489431594);

        /// <summary>ProductViewModel.ACCTIcon before a badge is chosen.</summary>
        public static readonly string ProductIconSmall = ResourceStrings.GetString(-489431591);

        /// <summary>ProductViewModel.ACCTIcon for a badged download.</summary>
        public static readonly string BadgeIcon = ResourceStrings.GetString(-489431828);
    }
}

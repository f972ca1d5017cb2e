/// <summary>
/// Maps a code string to a fixed blurb and up to two labels read through StringTable, then holds
/// them with two untyped values that callers set. The private constructor compares the code against
/// a series of table entries in order and fills the fields from the first match. A null or
/// unmatched code leaves every field null. The tag and extra values are not touched by the
/// constructor and stay null until SetTagValue or SetExtraValue is called.
/// </summary>
internal sealed class CodeDescriptor
{
	private string blurb;

	private object tagValue;

	private object extraValue;

	private string primaryLabel;

	private string secondaryLabel;

	/// <summary>
	/// Matching uses string equality with ==, which is ordinal and case-sensitive. The branches are
	/// tested top to bottom, and the first match ends the chain.
	/// </summary>
	private CodeDescriptor(string code)
	{
		if (code == null)
		{
			return;
		}

		if (code == StringTable.GetString(-489483388))
		{
			Blurb = StringTable.GetString(-489550532);
			SetPrimaryLabel(StringTable.GetString(-489550272));
			SetSecondaryLabel(StringTable.GetString(-489550327));
		}
		else if (code == StringTable.GetString(-489455582))
		{
			Blurb = StringTable.GetString(-489550123);
			SetPrimaryLabel(StringTable.GetString(-489553284));
			SetSecondaryLabel(StringTable.GetString(-489553354));
		}
		else if (code == StringTable.GetString(-489480316))
		{
			Blurb = StringTable.GetString(-489553390);
			SetPrimaryLabel(StringTable.GetString(-489551965));
			SetSecondaryLabel(StringTable.GetString(-489552259));
		}
		else if (code == StringTable.GetString(-489454546))
		{
			Blurb = StringTable.GetString(-489552295);
			SetPrimaryLabel(StringTable.GetString(-489547253));
			SetSecondaryLabel(StringTable.GetString(-489547070));
		}
		else if (code == StringTable.GetString(-489453622))
		{
			Blurb = StringTable.GetString(-489547094);
			SetPrimaryLabel(StringTable.GetString(-489546048));
			SetSecondaryLabel(StringTable.GetString(-489546085));
		}
		else if (code == StringTable.GetString(-489449232))
		{
			// This code gets the same blurb and primary label as the branch above and differs only
			// in its secondary label.
			Blurb = StringTable.GetString(-489547094);
			SetPrimaryLabel(StringTable.GetString(-489546048));
			SetSecondaryLabel(StringTable.GetString(-489549469));
		}
		else if (code == StringTable.GetString(-489551360))
		{
			// This branch and the three after it set no secondary label, so GetSecondaryLabel
			// returns null for these codes.
			Blurb = StringTable.GetString(-489549492);
			SetPrimaryLabel(StringTable.GetString(-489549361));
		}
		else if (code == StringTable.GetString(-489551174))
		{
			Blurb = StringTable.GetString(-489549492);
			SetPrimaryLabel(StringTable.GetString(-489549361));
		}
		else if (code == StringTable.GetString(-489551205))
		{
			Blurb = StringTable.GetString(-489549400);
			SetPrimaryLabel(StringTable.GetString(-489549361));
		}
		else if (code == StringTable.GetString(-489448243))
		{
			Blurb = StringTable.GetString(-489549425);
			SetPrimaryLabel(StringTable.GetString(-489549361));
		}
	}

	/// <summary>
	/// The setter is public, so a blurb chosen in the constructor can be replaced later.
	/// </summary>
	public string Blurb
	{
		get
		{
			return blurb;
		}
		set
		{
			blurb = value;
		}
	}

	public object GetTagValue()
	{
		return tagValue;
	}

	/// <summary>
	/// Any object, including null, is accepted as is and is handed back unchanged by GetTagValue.
	/// </summary>
	public void SetTagValue(object value)
	{
		tagValue = value;
	}

	public object GetExtraValue()
	{
		return extraValue;
	}

	public void SetExtraValue(object value)
	{
		extraValue = value;
	}

	public string GetPrimaryLabel()
	{
		return primaryLabel;
	}

	public void SetPrimaryLabel(string value)
	{
		primaryLabel = value;
	}

	public string GetSecondaryLabel()
	{
		return secondaryLabel;
	}

	public void SetSecondaryLabel(string value)
	{
		secondaryLabel = value;
	}
}

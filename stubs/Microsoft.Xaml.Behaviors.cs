// Stand-in for the WPF behaviours library Microsoft.Xaml.Behaviors, which no registry here serves.
// It holds only Behavior<T>, the base of the program's behaviours (xmlns
// "http://schemas.microsoft.com/xaml/behaviors").
using System;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behaviour that can be attached to one object at a time.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectCore
        {
            get { return this.associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, this.associatedObject))
            {
                return;
            }

            if (this.associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another object.");
            }

            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"The behavior needs a {this.associatedType.Name}, not a {dependencyObject.GetType().Name}.");
            }

            this.associatedObject = dependencyObject;
            if (dependencyObject != null)
            {
                this.OnAttached();
            }
        }

        public void Detach()
        {
            if (this.associatedObject == null)
            {
                return;
            }

            this.OnDetaching();
            this.associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected T AssociatedObject
        {
            get { return (T)this.AssociatedObjectCore; }
        }
    }
}

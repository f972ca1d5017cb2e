// Stand-in for the WPF behaviours library Microsoft.Xaml.Behaviors, which no registry here serves.
// It holds only Behavior<T> and the Interaction.Behaviors attached collection, enough to attach a
// behaviour to an element in code or from XAML (xmlns "http://schemas.microsoft.com/xaml/behaviors").
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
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

    /// <summary>
    /// The behaviours of one object. Added behaviours are attached to it and removed ones detached.
    /// </summary>
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        private DependencyObject associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, this.associatedObject))
            {
                return;
            }

            this.Detach();
            this.associatedObject = dependencyObject;
            foreach (Behavior behavior in this)
            {
                behavior.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (Behavior behavior in this)
            {
                behavior.Detach();
            }

            this.associatedObject = null;
        }

        protected override void ClearItems()
        {
            foreach (Behavior behavior in this)
            {
                behavior.Detach();
            }

            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.associatedObject != null)
            {
                if (e.OldItems != null)
                {
                    foreach (Behavior behavior in e.OldItems)
                    {
                        behavior.Detach();
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (Behavior behavior in e.NewItems)
                    {
                        behavior.Attach(this.associatedObject);
                    }
                }
            }

            base.OnCollectionChanged(e);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "InteractionBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The behaviours of obj, created and attached on first use. XAML adds to this collection
        /// through the Interaction.Behaviors attached property.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }

            return behaviors;
        }
    }
}

/*
 * Base for objects that raise property-change notifications and pass on the notifications of child
 * objects under a path prefix. A child set through ChangeChildValue or RegisterChildObject is
 * stored with the name of the property that holds it. Its events return through
 * OnChildPropertyChangedHandler as "Name.Inner" and go into OnPropertyChanged. There,
 * onPropertyChangedAction may cancel the notice or add more property names. callPropertyChanged
 * then runs onPropertyChangedHandler and the PropertyChanged event for each name in turn.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using NinjaTrader.NinjaScript;

using EVDELIX.Util;
using EVDELIX.Util.Extensions;


namespace EVDELIX.Common
{
    public abstract class ObjectBase : LoggableObjectBase, INotifyPropertyChanged
    {

        /// <summary>
        /// Maps each registered child to the property name used as the prefix of its relayed
        /// notifications, with one entry per child.
        /// </summary>
        private Dictionary<INotifyPropertyChanged, string> registeredObjects = new Dictionary<INotifyPropertyChanged, string>();


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the default-value hook from the base constructor, so a derived override executes
        /// after the derived class's field initializers but before its constructor body.
        /// </summary>
        protected ObjectBase() { SetDefaultValues(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetDefaultValues() { onSetDefaultValues(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onSetDefaultValues() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onPropertyChangedHandler(string propertyName) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool onPropertyChangedAction(string propertyName, ISet<string> notifyAlso) { return true; }


        /// <summary>
        /// Replaces the child held in a backing field. The old child is unsubscribed and the new
        /// one is subscribed under propertyName. The old child is disposed and freed only when it
        /// is a different instance, so passing the field's current value keeps it alive. Returns
        /// newChild; a null newChild clears the field after the old child is freed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T ChangeChildValue<T>(ref T child, T newChild, [CallerMemberName] string propertyName = "")
            where T : BasicObjectBase, INotifyPropertyChanged
        {

            this.UnregisterChildObject(child);

            // Registering happens before the old child is freed; if the same instance is passed
            // again it is unregistered and re-registered, and kept alive below.
            if (newChild != null)
                this.RegisterChildObject(newChild, propertyName);


            if (child != null && !ReferenceEquals(child, newChild))
            {
                if (child is IDisposable)
                    ((IDisposable)child).Dispose();

                child.Free();
                child = default(T);
            }

            child = newChild;

            return newChild;
        }


        /// <summary>
        /// Skips null children and empty names, because a child without a name would have no prefix
        /// for its relayed notifications.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RegisterChildObject(INotifyPropertyChanged child, [CallerMemberName] string propertyName = "")
        {
            if (child == null || string.IsNullOrEmpty(propertyName))
                return;

            this.registeredObjects.AddOrUpdate(child, propertyName);

            child.PropertyChanged += new PropertyChangedEventHandler(this.OnChildPropertyChangedHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UnregisterChildObject(INotifyPropertyChanged child)
        {
            if (child == null)
                return;

            // Removing with a newly created delegate works because delegates compare equal by
            // target and method.
            child.PropertyChanged -= new PropertyChangedEventHandler(this.OnChildPropertyChangedHandler);
            this.registeredObjects.Remove(child);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            HashSet<string> notifyAlso = null;

            if (string.IsNullOrEmpty(propertyName))
                return;

            notifyAlso = new HashSet<string>();

            // The hook can cancel the notification by returning false, or add names to notifyAlso,
            // whose set drops duplicates. For example, a hook that returns true and adds "Total"
            // when "Price" changes raises Price and then Total.
            if (!onPropertyChangedAction(propertyName, notifyAlso))
                return;

            this.callPropertyChanged(propertyName, notifyAlso.ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            // Takes the member name from a lambda such as () => Count, which gives "Count". A body
            // that is not a member access fails the cast with InvalidCastException.
            OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsProperty(string propertyName, string expected, TextComparator comparator = TextComparator.RegExp)
        {
            // Passes the comparison to TextUtil.Matches, with TextComparator.RegExp as the default
            // mode.
            return TextUtil.Matches(propertyName, expected, comparator);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChildPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            var child = sender as INotifyPropertyChanged;

            // A registered child's event is raised again with its property name as prefix. A child
            // held in "Settings" that raises "Width" becomes "Settings.Width", and deeper nesting
            // stacks, as in "Settings.Inner.Width". Senders not in the map get the "?." prefix
            // instead.
            if (child != null && registeredObjects.ContainsKey(child))
            {
                OnPropertyChanged(registeredObjects[child] + "." + e.PropertyName);
                return;
            }
            else
            {
                OnPropertyChanged("?." + e.PropertyName);
                return;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void callPropertyChanged(string propertyName, string[] notifyAlsoProperties = null)
        {
            // The delegate is read once, so the null checks and invocations below all use the same
            // subscriber list even if subscriptions change meanwhile.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            // With no subscribers the change is only logged, but the local hook below still runs.
            if (handler == null)
                Logger.Instance.DebugAndPrint(string.Format(@"[{0}:{1}] Changed", this.GetType().Name, propertyName), Features.FeatureDetail.PropertyChange, PrintTo.OutputTab1, false);

            // changed property first
            this.onPropertyChangedHandler(propertyName);

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));

            //
            // aggregating properties that need to notify
            if (notifyAlsoProperties != null)
                for (int i = 0; i < notifyAlsoProperties.Length; i++)
                {
                    var passthroughPropertyName = notifyAlsoProperties[i];

                    if (handler == null)
                        Logger.Instance.DebugAndPrint(string.Format(@"[{0}:->{1}] Notified", this.GetType().Name, passthroughPropertyName), Features.FeatureDetail.PropertyChange, PrintTo.OutputTab1, false);

                    // Each extra name follows the same order as the changed property: the local
                    // hook first, then the event.
                    this.onPropertyChangedHandler(passthroughPropertyName);

                    if (handler != null)
                        handler(this, new PropertyChangedEventArgs(passthroughPropertyName));

                }
        }


    }
}

/*
 * Keeps one property of a WinForms control and one property of an INotifyPropertyChanged object
 * equal in both directions, using reflection. The constructor finds both properties and the
 * control's matching "Changed" event, then subscribes to both sides at once. Each handler detaches
 * the other side's handler before writing and reattaches it in a finally block, so a write does
 * not echo back. Optional setter delegates replace the reflection copy in either direction.
 * ControlPropertySyncManager collects these objects so they can be synced or detached together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

namespace GaldaLor.RecoveryManager.Config.Util
{
    public class ControlPropertySync
    {
        private readonly Control Control;
        private readonly INotifyPropertyChanged INotifyPropertyObject;
        private readonly EventInfo ControlEventInfo;
        private readonly PropertyInfo ControlPropertyInfo;
        private readonly PropertyInfo INotifyPropertyInfo;
        private readonly String INotifyPropertyObjectName;

        /// <summary>
        /// Kept in a field so the same delegate that was added can later be passed to
        /// RemoveEventHandler.
        /// </summary>
        private readonly Delegate ControlDelegate;

        /// <summary>
        /// When set, it is called with no arguments instead of the reflection copy from the object
        /// to the control, so it must read and write the values itself.
        /// </summary>
        public PropertySetter ControlSetter { get; set; }
        /// <summary>
        /// When set, it is called with no arguments instead of the reflection copy from the control
        /// to the object.
        /// </summary>
        public PropertySetter INotifyPropertySetter { get; set; }

        public ControlPropertySync(Control control, String controlPropertyName, INotifyPropertyChanged iNotifyPropertyObject, String iNotifyPropertyObjectName)
        {
            Control = control;
            INotifyPropertyObject = iNotifyPropertyObject;
            INotifyPropertyObjectName = iNotifyPropertyObjectName;

            ControlPropertyInfo = Control.GetType().GetProperty(controlPropertyName);
            INotifyPropertyInfo = INotifyPropertyObject.GetType().GetProperty(INotifyPropertyObjectName);

            // For example, "Checked" gives "CheckedChanged". The control must expose an event with
            // this name, or ControlEventInfo is null and subscribing in AddControlHandler fails.
            String controlEventName = String.Format("{0}Changed", controlPropertyName);
            ControlEventInfo = Control.GetType().GetEvent(controlEventName);
            // Binds ControlChangedHandler on this instance as a plain EventHandler, so the
            // control's event must accept that delegate type.
            ControlDelegate = Delegate.CreateDelegate(typeof(EventHandler), this, "ControlChangedHandler");

            AddPropertyHandler();
            AddControlHandler();
        }

        public void SyncControl()
        {
            // Raises the handler by hand with the tracked name, so the object's current value is
            // pushed into the control.
            PropertyChangedHandler(INotifyPropertyObject, new PropertyChangedEventArgs(INotifyPropertyObjectName));
        }

        public void SyncProperty()
        {
            // Pulls the control's current value into the object, as if the control had raised its
            // event.
            ControlChangedHandler(Control, EventArgs.Empty);
        }


        private void AddPropertyHandler()
        {
            INotifyPropertyObject.PropertyChanged += PropertyChangedHandler;
        }

        private void AddControlHandler()
        {
            ControlEventInfo.AddEventHandler(Control, ControlDelegate);
        }


        private void RemovePropertyHandler()
        {
            INotifyPropertyObject.PropertyChanged -= PropertyChangedHandler;
        }

        private void RemoveControlHandler()
        {
            ControlEventInfo.RemoveEventHandler(Control, ControlDelegate);
        }


        private void PropertyChangedHandler(Object sender, PropertyChangedEventArgs args)
        {
            // PropertyChanged fires for every property of the object, so notifications for other
            // names are ignored.
            if (!args.PropertyName.Equals(INotifyPropertyObjectName))
            {
                return;
            }

            try
            {
                // Without this, setting the control would raise its Changed event and write the
                // same value straight back to the object. The finally block reattaches the handler
                // even if the setter throws.
                RemoveControlHandler();
                if (ControlSetter != null)
                {
                    ControlSetter();
                }
                else
                {
                    // Reads from sender, which is INotifyPropertyObject both for real
                    // notifications and for SyncControl.
                    Object value = INotifyPropertyInfo.GetValue(sender, null);
                    ControlPropertyInfo.SetValue(Control, value, null);
                }
            }
            finally
            {
                AddControlHandler();
            }
        }

        private void ControlChangedHandler(Object sender, EventArgs args)
        {
            try
            {
                // Mirrors PropertyChangedHandler: stops the object's PropertyChanged from
                // re-entering and writing back to the control.
                RemovePropertyHandler();
                if (INotifyPropertySetter != null)
                {
                    INotifyPropertySetter();
                }
                else
                {
                    Object value = ControlPropertyInfo.GetValue(Control, null);
                    INotifyPropertyInfo.SetValue(INotifyPropertyObject, value, null);
                }
            }
            finally
            {
                AddPropertyHandler();
            }
        }

        /// <summary>
        /// After this call the instance no longer reacts to either side, but SyncControl and
        /// SyncProperty still work when called directly.
        /// </summary>
        public void UnregisterEvents()
        {
            RemovePropertyHandler();
            RemoveControlHandler();
        }


        /// <summary>
        /// For example, Sync(box, b =&gt; b.Text, settings, s =&gt; s.Name) links box.Text with
        /// settings.Name by extracting the names "Text" and "Name".
        /// </summary>
        public static ControlPropertySync Sync<TControl, TControlValueType, TProperty, TPropertyValueType>(TControl control, Expression<Func<TControl, TControlValueType>> controlPropertyExpression, TProperty propertyChangedObject, Expression<Func<TProperty, TPropertyValueType>> objectPropertyExpression)
            where TControl : Control
            where TProperty : INotifyPropertyChanged
        {
            return new ControlPropertySync(
                control,
                GetPropertyName(controlPropertyExpression),
                propertyChangedObject,
                GetPropertyName(objectPropertyExpression));
        }

        static String GetPropertyName<T1, T2>(Expression<Func<T1, T2>> selectorExpression)
        {
            if (selectorExpression == null)
            {
                throw new ArgumentNullException("selectorExpression");
            }

            // A lambda that returns a value type through an object-typed result wraps the member
            // access in a conversion, so the UnaryExpression operand is checked next. For x =>
            // x.A.B, only "B" is returned.
            MemberExpression body = selectorExpression.Body as MemberExpression;
            if (body == null)
            {
                var operand = (UnaryExpression)selectorExpression.Body;
                body = operand.Operand as MemberExpression;
            }
            if (body == null)
            {
                throw new ArgumentException("Invalid property expression", "selectorExpression");
            }
            return body.Member.Name;
        }
    }


    /// <summary>
    /// Owns a set of syncs so a view can push, pull or detach all of them in one call.
    /// </summary>
    public class ControlPropertySyncManager : List<ControlPropertySync>
    {
        public void Teardown()
        {
            // Each sync is removed from the list before its events are detached. The loop runs
            // until the list is empty, so it works on a list of any length.
            while (Count > 0)
            {
                ControlPropertySync controlPropertySync = this[0];
                Remove(controlPropertySync);
                controlPropertySync.UnregisterEvents();
            }
        }

        public void SyncControls()
        {
            foreach (var item in this)
            {
                item.SyncControl();
            }
        }

        public void SyncProperties()
        {
            foreach (var item in this)
            {
                item.SyncProperty();
            }
        }
    }
}

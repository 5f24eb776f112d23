using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GaldaLor.RecoveryManager.Infrastructure
{
    /// <summary>
    /// Base of the settings objects: SetField changes a field and raises PropertyChanged with the
    /// name of the property that the lambda names.
    /// </summary>
    public abstract class ModelObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression) property.Body).Member.Name));
            }
            return true;
        }
    }
}

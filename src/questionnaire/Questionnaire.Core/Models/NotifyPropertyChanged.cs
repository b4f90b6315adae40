/*
 * Base for bindable models. SetProperty stores a value and raises PropertyChanged only when it
 * differs by EqualityComparer<T>.Default, and returns whether it did; CallerMemberName fills in
 * the calling property's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Questionnaire.Core.Models
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Expects a lambda such as () => Name; a body that is not a member access throws
            // InvalidCastException.
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}

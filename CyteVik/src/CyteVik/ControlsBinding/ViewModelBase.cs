/*
 * Base for view models that raises PropertyChanged on the calling thread, and only when a setter
 * actually changes the stored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyteVik.ControlsBinding
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        virtual protected bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so setting an equal value returns false and raises
            // no event.
            if (EqualityComparer<T>.Default.Equals(member, value)) return false;

            member = value;
            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System;

namespace PB_Menu.Properties
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the name of its caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}

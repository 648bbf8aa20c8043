using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Base of the model classes that tell bound views of property changes.
    /// </summary>
    [Serializable]
    public class DataModelCommons : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void TriggerPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The lambda must return a member, such as () =&gt; Name.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return (propertyExpression.Body as MemberExpression).Member.Name;
        }
    }
}

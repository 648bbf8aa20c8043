/*
 * Describes one graph: the sensor-to-graph entries it inherits as a collection, plus axis limits
 * and a title. Only Title raises PropertyChanged; the axis values are plain fields or
 * auto-properties and notify nothing. A new graph's temperature axis runs from 0 to 3000, with an
 * empty title.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Raylib.Multidrop.model
{
    [Serializable]
    class GraphConfiguration : ObservableCollection<SensorToGraphConfiguration>, INotifyPropertyChanged
    {
        private string _title;

        public double TemperatureAxisMaximum;
        public double TemperatureAxisMinimum;
        public double TimeAxisMaximum { get; set; }
        public double TimeAxisMinimum { get; set; }
        public double TimeAxisOffset { get; set; }
        public DateTime XAxisMaximum;

        public DateTime XAxisMinimum;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // The name comes from the lambda, so renaming the property keeps the notification
                // text correct.
                TriggerPropertyChanged(GetPropertyName(() => Title));
            }
        }


        public GraphConfiguration()
            : base()
        {
            TemperatureAxisMaximum = 3000;
            TemperatureAxisMinimum = 0;
            Title = string.Empty;

        }

        protected virtual void TriggerPropertyChanged(string propertyName)
        {

            // Uses ObservableCollection's protected OnPropertyChanged, which raises the
            // PropertyChanged event already used for its Count and indexer changes.
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {

            // Example: () => Title yields "Title". A body that is not a member access makes the
            // cast give null, and the call throws NullReferenceException.
            return (propertyExpression.Body as MemberExpression).Member.Name;
        }


    }
}

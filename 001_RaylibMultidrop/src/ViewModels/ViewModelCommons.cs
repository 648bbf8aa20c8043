using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Media;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification plus what the dock layout shows of a pane. The
    /// icon is held as object, so this class also loads where WPF is missing.
    /// </summary>
    public abstract class ViewModelCommons : INotifyPropertyChanged, IDisposable
    {
        private string _title;
        private string _contentId;
        private object _iconSource;
        private bool _isVisible = true;
        private bool _hasSettings;
        private bool _hasHelpFeature;

        /// <summary>
        /// The context of the creating thread, so work from other threads can be posted back to
        /// it. Without one (no UI thread) posts go to the thread pool.
        /// </summary>
        protected SynchronizationContext currentSyncContext;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelCommons()
        {
            currentSyncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        protected ViewModelCommons(string title) : this()
        {
            _title = title;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    TriggerPropertyChanged(GetPropertyName(() => Title));
                }
            }
        }

        public string ContentId
        {
            get { return _contentId; }
            set
            {
                if (_contentId != value)
                {
                    _contentId = value;
                    TriggerPropertyChanged(GetPropertyName(() => ContentId));
                }
            }
        }

        public ImageSource IconSource
        {
            get { return _iconSource as ImageSource; }
            set
            {
                _iconSource = value;
                TriggerPropertyChanged(GetPropertyName(() => IconSource));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    TriggerPropertyChanged(GetPropertyName(() => IsVisible));
                }
            }
        }

        public virtual bool HasSettings
        {
            get { return _hasSettings; }
            protected set
            {
                _hasSettings = value;
                TriggerPropertyChanged(GetPropertyName(() => HasSettings));
            }
        }

        public bool HasHelpFeature
        {
            get { return _hasHelpFeature; }
            protected set
            {
                _hasHelpFeature = value;
                TriggerPropertyChanged(GetPropertyName(() => HasHelpFeature));
            }
        }

        protected void TriggerPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The lambda must return a member, such as () =&gt; Title.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return (propertyExpression.Body as MemberExpression).Member.Name;
        }

        public virtual void Dispose()
        {
        }
    }
}

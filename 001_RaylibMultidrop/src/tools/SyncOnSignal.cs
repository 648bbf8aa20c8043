/*
 * Keeps one property in step across several objects. Whenever a carrier raises PropertyChanged for
 * propertyName, sync is called with that carrier as source and each other carrier as target.
 */
using System;
using Raylib.Multidrop.ViewModels;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

namespace Raylib.Multidrop.tools
{
    class SyncOnSignal : ViewModelCommons
    {
        List<INotifyPropertyChanged> carriers;

        int locking;
        String propertyName;
        Action<object, object> sync;

        public SyncOnSignal(List<INotifyPropertyChanged> carriers, String propertyName, Action<object, object> sync)
        {
            this.carriers = carriers;
            this.propertyName = propertyName;
            this.sync = sync;

            foreach (INotifyPropertyChanged item in carriers)
            {
                item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyName == e.PropertyName)
            {
                // If sync changes the property on the targets, their own events arrive while
                // locking is 1 and are ignored, so the change does not bounce back. Example: when
                // A changes, sync(A, B) and sync(A, C) each run once.
                if (Interlocked.CompareExchange(ref locking, 1, 0) == 0)
                {
                    foreach (INotifyPropertyChanged item in carriers)
                    {
                        if (item != sender)
                        {
                            sync(sender, item);
                        }
                    }

                    locking = 0;
                }
            }
        }

        public override void Dispose()
        {
        }
    }
}

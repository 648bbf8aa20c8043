/*
 * Keeps a list of TrackConfigurationViewModel objects in step with an observable collection of
 * GraphTrackConfig. Each wrapper gets the shared device name configuration and a
 * DigitalViewCommandFilter built on that wrapper. Only change events fill the list, so configs
 * already in the source when it is built appear after the first Replace, Move or Reset.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Raylib.Multidrop.ViewModels
{
    class ObservableTrackconfigurationViewModelCollection : ObservableCollection<TrackConfigurationViewModel>
    {
        ObservableCollection<Raylib.Multidrop.model.GraphTrackConfig> linkage;
        Raylib.Multidrop.model.IDeviceNameConfiguration config;

        public ObservableTrackconfigurationViewModelCollection(ObservableCollection<Raylib.Multidrop.model.GraphTrackConfig> linkage, Raylib.Multidrop.model.IDeviceNameConfiguration config)
        {
            linkage.CollectionChanged += new NotifyCollectionChangedEventHandler(linkage_CollectionChanged);
            this.config = config;
            this.linkage = linkage;
            
        }

        /// <summary>
        /// The new delegate compares equal to the one added in the constructor, so this removes
        /// that subscription.
        /// </summary>
        ~ObservableTrackconfigurationViewModelCollection()
        {
            linkage.CollectionChanged -= new NotifyCollectionChangedEventHandler(linkage_CollectionChanged);
        }

        void linkage_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        // New view models are appended at the end of this list.
                        TrackConfigurationViewModel trackViewModel = new TrackConfigurationViewModel(item as Raylib.Multidrop.model.GraphTrackConfig, config);
                        trackViewModel.CommandFilter = new viewdatafilters.DigitalViewCommandFilter(trackViewModel);
                        this.Add(trackViewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Each RemoveAt shifts later items down, so removing at OldStartingIndex once
                    // per old item takes out a block: index 2 with three old items removes the
                    // entries that were at 2, 3 and 4.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        this.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                // Replace, Move and Reset rebuild the list from the source, so both stay in step.
                default:
                    this.Clear();
                    foreach (var item in linkage)
                    {
                        TrackConfigurationViewModel trackViewModel = new TrackConfigurationViewModel(item, config);
                        trackViewModel.CommandFilter = new viewdatafilters.DigitalViewCommandFilter(trackViewModel);
                        this.Add(trackViewModel);
                    }
                    break;
            }
        }
    }
}

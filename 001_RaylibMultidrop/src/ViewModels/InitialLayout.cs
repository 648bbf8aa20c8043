/*
 * Places new AvalonDock documents by content type into two document pane groups, one vertical and
 * one horizontal, each with at least two panes. BeforeInsertDocument finds or builds those groups
 * in the layout's panel tree and keeps them in the vertical and horizontal fields, which carry
 * over between calls. It then picks a group and a pane index for the content and adds the document
 * there, returning true so AvalonDock skips its own placement. AfterInsertDocument records the
 * newest graph document in FinalSelected, and anchorables are left to AvalonDock.
 */
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Controls;
using System.Linq;
using Xceed.Wpf.AvalonDock;

namespace Raylib.Multidrop.ViewModels
{
    class InitialLayout : ILayoutUpdateStrategy
    {
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {

        }

        /// <summary>
        /// These fresh groups are used only when the layout lacks a group of that orientation; a
        /// group found in the layout replaces the field, so later calls place documents into it.
        /// </summary>
        LayoutDocumentPaneGroup vertical = new LayoutDocumentPaneGroup();
        LayoutDocumentPaneGroup horizontal = new LayoutDocumentPaneGroup();

        
        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            bool groupsReady = false;
            // Set on every call so a fresh group has its orientation before it is inserted; on a
            // group already found in the layout the value stays the same.
            vertical.Orientation = Orientation.Vertical;
            horizontal.Orientation = Orientation.Horizontal;
            
            LayoutPanel panel = layout.RootPanel;
            // Walks down the first child of each nested LayoutPanel until it finds document groups
            // or panes, and returns false when a panel has no children, or its first child is no
            // panel, so AvalonDock falls back to its own placement.
            while (!groupsReady)
            {
                int docPaneCount = panel.Children.Count(o => o is LayoutDocumentPane);
                int docPaneGrpCount = panel.Children.Count(o => o is LayoutDocumentPaneGroup);
                // Groups are present: one of each orientation is taken from the panel, and a
                // missing one is added, vertical at the front and horizontal at the end.
                if (docPaneGrpCount > 0)
                {
                    bool hasVerticalGroup = false;
                    bool hasHorizontalGroup = false;
                    
                    foreach (var item in panel.Children)
                    {
                        if(item as LayoutDocumentPaneGroup != null)
                        {
                            if((item as LayoutDocumentPaneGroup).Orientation == Orientation.Vertical)
                            {
                                vertical = item as LayoutDocumentPaneGroup;
                                hasVerticalGroup = true;
                            }
                            else if ((item as LayoutDocumentPaneGroup).Orientation == Orientation.Horizontal)
                            {
                                horizontal = item as LayoutDocumentPaneGroup;
                                hasHorizontalGroup = true;
                            }
                        }
                        // The scan stops as soon as one group of each orientation is known.
                        if (hasVerticalGroup)
                        {
                            if (hasHorizontalGroup)
                            {
                                break;
                            }
                        }

                    }
                    if (!hasVerticalGroup)
                    {
                        panel.Children.Insert(0, vertical);
                    }
                    if (!hasHorizontalGroup)
                    {
                        panel.Children.Add(horizontal);
                    }
                    groupsReady = true;
                }
                else if (docPaneCount > 0)
                {
                    // Loose document panes at the front of the panel go into the horizontal group,
                    // then both groups are appended; groupsReady stays false, so the next pass
                    // sees the groups and takes the branch above.
                    for (int i = 0; i < panel.Children.Count; i++)
                    {
                        if(panel.Children[0] as LayoutDocumentPane != null)
                        {
                            horizontal.Children.Add(panel.Children[0] as LayoutDocumentPane);
                            i--;
                        }
                    }
                    panel.Children.Add(horizontal);
                    panel.Children.Add(vertical);
                }
                else if (panel.Children.Count > 0)
                {
                    // Neither groups nor panes at this level, so the walk descends into the first
                    // child when that child is a panel.
                    if(panel.Children[0] as LayoutPanel != null)
                    {
                        panel = panel.Children[0] as LayoutPanel;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }


            // A content type outside the three handled here is left to AvalonDock's own placement.
            LayoutDocumentPane target = new LayoutDocumentPane();
            // Graph plots go to pane 0 of the horizontal group, digital values to pane 0 of the
            // vertical group, and video to pane 1 of the vertical group.
            LayoutDocumentPaneGroup determinedTarget = vertical;
            if (anchorableToShow.Content is GraphPlotViewModel)
            {
                determinedTarget = horizontal;
                target = checkPaneCountAndReturnTargetPane(determinedTarget, 2, 0);
            }
            else if(anchorableToShow.Content is DigitalValueViewModel)
            {
                determinedTarget = vertical;
                target = checkPaneCountAndReturnTargetPane(determinedTarget, 2, 0);
            }
            else if(anchorableToShow.Content is VideoViewModel)
            {
                determinedTarget = vertical;
                target = checkPaneCountAndReturnTargetPane(determinedTarget, 2, 1);
            }
            else
                return false;
 
            // The document becomes the pane's last child, so Count - 1 selects it; in a pane
            // already holding two documents that is index 2.
            target.Children.Add(anchorableToShow);
            anchorableToShow.IsActive = anchorableToShow.IsEnabled = true;
            target.SelectedContentIndex = target.Children.Count - 1;
            // True reports the document as placed, so AvalonDock does not insert it itself.
            return true;
        }

        private LayoutDocumentPane checkPaneCountAndReturnTargetPane(LayoutDocumentPaneGroup target, int paneCount, int paneIndex)
        {
            // A group with fewer than two panes gets more; then the pane at index paneIndex is
            // returned. paneCount is not read.
            int docPaneCountInTargetGrp = target.Children.Count(o => o is LayoutDocumentPane);
            while (true)
            {
                switch (docPaneCountInTargetGrp)
                {
                    case 0:
                        target.Children.Add(new LayoutDocumentPane());
                        target.Children.Add(new LayoutDocumentPane());
                        break;
                    case 1:
                        target.Children.Add(new LayoutDocumentPane());
                        break;
                    case 2:
                        // With the count at 2 the index goes straight into the group's children,
                        // so paneIndex must be 0 or 1.
                        return target.Children[paneIndex] as LayoutDocumentPane;
                    default:
                        // More than two panes: non-pane children are skipped and panes are counted
                        // in order, so with children pane, group, pane, pane and paneIndex 1 the
                        // third child is returned.
                        docPaneCountInTargetGrp = 0;
                        foreach (var item in target.Children)
                        {
                            if(item as LayoutDocumentPane != null)
                            {
                                if(docPaneCountInTargetGrp++ == paneIndex)
                                return item as LayoutDocumentPane;
                            }
                        }
                        break;
                }
                // After panes are added the count is taken again and the switch runs once more,
                // reaching case 2 for a group that began with 0 or 1 panes.
                docPaneCountInTargetGrp = target.Children.Count(o => o is LayoutDocumentPane);
            }
        }

        LayoutDocument finalSelected;

        /// <summary>
        /// Holds what AfterInsertDocument last stored, the most recent graph document, or what a
        /// caller assigned; null until either happens.
        /// </summary>
        public LayoutDocument FinalSelected
        {
            get { return finalSelected; }
            set { finalSelected = value; }
        }

        
        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
            if(anchorableShown.Content is GraphPlotViewModel)
            {
                finalSelected = anchorableShown;
            }
        }
    }
}

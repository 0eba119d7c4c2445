using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MeldeBex.View
{
    /// <summary>
    /// UIA (User Interface Automation) doesn't pick up ItemsControls as needed.
    /// This class is a modification of the ItemsControl class but one that will be seen by UIA
    /// </summary>
    public class AutomationItemsControl : ItemsControl
    {
        /// <summary>
        /// Returns class-specific System.Windows.Automation.Peers.ItemsControlAutomationPeer
        /// implementation.
        /// </summary>
        /// <returns>
        ///     The type-specific System.Windows.Automation.Peers.AutomationPeer subclass to
        ///     return.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ModifiedItemsControlAutomationPeer(this);
        }

        /// <summary>
        /// This peer is reported as a control element and builds item peers of the custom type
        /// defined below.
        /// </summary>
        private class ModifiedItemsControlAutomationPeer : ItemsControlAutomationPeer
        {
            public ModifiedItemsControlAutomationPeer(ItemsControl control) : base(control)
            {
            }

            /// <summary>
            /// Creates a specific kind of peer for an item within the data model that is backing
            /// this ItemsControl. 
            /// </summary>
            /// <param name="item">
            /// The item that this peer will be based on. 
            /// </param>
            /// <returns>
            /// The peer for the item. 
            /// </returns>
            protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
            {
                return new ModifiedItemAutomationPeer(item, this);
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Each item is exposed as a ListItem with the fixed class name "Item", whatever the type of
    /// the data object behind it.
    /// </summary>
    internal class ModifiedItemAutomationPeer : ItemAutomationPeer
    {
        public ModifiedItemAutomationPeer(object item, ItemsControlAutomationPeer peer) : base(item, peer)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }

        protected override string GetClassNameCore()
        {
            return "Item";
        }
    }
}

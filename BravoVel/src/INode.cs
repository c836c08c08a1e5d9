using System.Drawing;

namespace BravoVel {
    /// <summary>
    /// A node of the tree's model. The tree asks nodes for their children by index and for the
    /// texts of their row; it keeps no copy of the model.
    /// </summary>
    public interface INode {
        /// <summary>
        /// Number of children.
        /// </summary>
        int Count { get; }

        INode GetChild(int index);

        /// <summary>
        /// Index of the child node, -1 if it is not a child of this node.
        /// </summary>
        int GetIndexOfChild(INode node);

        /// <summary>
        /// Fills one text per column. A column left null is covered by the text of the column
        /// before it.
        /// </summary>
        void GetText(string[] text);

        /// <summary>
        /// Brush for the row's text; null draws with the tree's default brush.
        /// </summary>
        Brush GetBrush();
    }
}

// Stand-in for the Welririx framework (Welririx.UI.Web.Controls): the controls that the views
// declare, the tree's nodes and menus, and the states that the controls hand to the applets.
using System.Collections.Generic;
using System.Linq;

namespace Welririx.UI.Web.Controls
{
    #region Controls

    public abstract class Control
    {
        public string ID { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Required { get; set; }
        /// <summary>CompListId.Property.Property that the control shows and writes back.</summary>
        public string DataMember { get; set; }
        /// <summary>The applet handler that a click calls.</summary>
        public string OnClick { get; set; }
        public string ValidationMessage { get; set; }
        /// <summary>The container whose swapped view holds the control, or null.</summary>
        internal string Container { get; set; }

        /// <summary>What the applet reads through GetControlValue.</summary>
        public abstract object Value { get; }

        /// <summary>The user's entry, or a bound value to show.</summary>
        internal abstract void SetText(string p_sText);
    }

    public class EditBox : Control
    {
        public string Text { get; set; } = "";

        public override object Value
        {
            get { return Text; }
        }

        internal override void SetText(string p_sText)
        {
            Text = p_sText ?? "";
        }
    }

    public class CheckBox : Control
    {
        public bool Checked { get; set; }

        public override object Value
        {
            get { return Checked; }
        }

        internal override void SetText(string p_sText)
        {
            Checked = p_sText == "true" || p_sText == "True" || p_sText == "1";
        }
    }

    public class Button : Control
    {
        public string Text { get; set; }

        public override object Value
        {
            get { return Text; }
        }

        internal override void SetText(string p_sText)
        {
            Text = p_sText;
        }
    }

    /// <summary>
    /// A placeholder whose content is the view swapped into it.
    /// </summary>
    public class Container : Control
    {
        public string ViewUrl { get; set; }

        public override object Value
        {
            get { return ViewUrl == null ? null : System.IO.Path.GetFileName(ViewUrl); }
        }

        internal override void SetText(string p_sText)
        {
        }
    }

    public class DropDownItem
    {
        public DropDownItem(string p_sText, string p_sValue, string p_sToolTip)
        {
            Text = p_sText;
            Value = p_sValue;
            ToolTip = p_sToolTip;
        }

        public string Text { get; private set; }
        public string Value { get; private set; }
        public string ToolTip { get; private set; }
    }

    public class DropDownBox : Control
    {
        public List<DropDownItem> Items { get; } = new List<DropDownItem>();
        public string SelectedValue { get; set; }

        /// <summary>The selected item's value; with none selected, the first item's, as a browser does.</summary>
        public override object Value
        {
            get
            {
                DropDownItem l_objItem = Items.FirstOrDefault(p_objItem => p_objItem.Value == SelectedValue) ?? Items.FirstOrDefault();
                return l_objItem == null ? null : l_objItem.Value;
            }
        }

        internal override void SetText(string p_sText)
        {
            DropDownItem l_objItem = Items.FirstOrDefault(p_objItem => p_objItem.Value == p_sText)
                ?? Items.FirstOrDefault(p_objItem => p_objItem.Text == p_sText);
            if (l_objItem != null)
            {
                SelectedValue = l_objItem.Value;
            }
        }
    }

    #endregion

    #region Grid

    public class GridCell
    {
        public object Value { get; set; }
    }

    public class GridRow
    {
        public object Key { get; set; }
        public Dictionary<string, GridCell> Cells { get; } = new Dictionary<string, GridCell>();
    }

    public class GridState
    {
        public object DataSource { get; set; }
        public object SelectedKey { get; set; }
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();
        public List<object> DeletedKeys { get; } = new List<object>();
    }

    public class GridColumn
    {
        public string ID { get; set; }
        public string Field { get; set; }
    }

    /// <summary>
    /// A grid of a CompList collection: one row an item, keyed by KeyField.
    /// </summary>
    public class Grid : Control
    {
        public string DataSource { get; set; }
        public string KeyField { get; set; }
        /// <summary>The field that a rearrangement renumbers.</summary>
        public string OrderField { get; set; }
        public string OnDelete { get; set; }
        public string OnEdit { get; set; }
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public List<GridRow> Rows { get; } = new List<GridRow>();
        public GridState State { get; } = new GridState();

        public override object Value
        {
            get { return State; }
        }

        internal override void SetText(string p_sText)
        {
        }
    }

    #endregion

    #region Tree

    public class MenuCommand
    {
        public MenuCommand(string p_sText, string p_sHandler)
        {
            Text = p_sText;
            Handler = p_sHandler;
        }

        public string Text { get; private set; }
        public string Handler { get; private set; }
        /// <summary>The access right that a user needs to see and run the command.</summary>
        public int ViewAccessId { get; set; }
        public string ServerRuleParameter { get; set; }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }

    public class TreeNodeWeb
    {
        public TreeNodeWeb(string p_sID, string p_sText)
        {
            ID = p_sID;
            Text = p_sText;
        }

        public string ID { get; private set; }
        public string Text { get; private set; }
        public string IconUrl { get; set; }
        public List<TreeNodeWeb> Children { get; } = new List<TreeNodeWeb>();
        public MenuCommandCollection Menu { get; } = new MenuCommandCollection();
        /// <summary>True once the node's children were sent; expanding it again asks nothing.</summary>
        public bool IsLoaded { get; set; }
        /// <summary>True when the node was told it has no children: it shows no expander.</summary>
        public bool HasNoMoreNodes { get; set; }

        public TreeNodeWeb Find(string p_sID)
        {
            if (ID == p_sID)
            {
                return this;
            }
            return Children.Select(p_objChild => p_objChild.Find(p_sID)).FirstOrDefault(p_objNode => p_objNode != null);
        }

        public TreeNodeWeb FindParent(string p_sID)
        {
            if (Children.Any(p_objChild => p_objChild.ID == p_sID))
            {
                return this;
            }
            return Children.Select(p_objChild => p_objChild.FindParent(p_sID)).FirstOrDefault(p_objNode => p_objNode != null);
        }
    }

    public class TreeSelectionState
    {
        /// <summary>The node that the user's last click, expansion or menu acted on.</summary>
        public string ActionNodeId { get; set; }
    }

    public class Tree : Control
    {
        public TreeNodeWeb Root { get; set; }
        public string OnExpand { get; set; }
        public TreeSelectionState State { get; } = new TreeSelectionState();

        public override object Value
        {
            get { return State; }
        }

        internal override void SetText(string p_sText)
        {
        }
    }

    #endregion
}

namespace Welririx.UI.Web.Controls.DataControls
{
    public enum GridSelMode
    {
        None
    }
}

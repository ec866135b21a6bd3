/*
 * Edits the link items of one column in place: replacing, disabling, re-enabling, inserting,
 * reordering and deleting. Each method finds the item by reference in the column's list at the
 * moment it runs rather than trusting an index from the render, then calls Save and RenderBoard.
 * That order matters because Save rebuilds the search hits that the next render reads.
 */
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void EditLinkItem(LinkColumn col, LinkItem item)
    {
        // The dialog returns a new object or null on cancel. The original item is replaced rather
        // than changed.
        var edited = LinkEditDialog.Edit(this, item, _board.DefaultTextColor, false);
        if (edited is null) return;
        var idx = col.Items.IndexOf(item);
        // If the item is no longer in the column, the edit is dropped, but the board is still
        // saved and re-rendered.
        if (idx >= 0) col.Items[idx] = edited;
        Save();
        RenderBoard();
    }

    private void DeprecateLinkItem(LinkItem item)
    {
        if (string.IsNullOrWhiteSpace(item.Url)) return;
        // Disabling only adds a leading "-" and never a second one. Empty or whitespace URLs are
        // left alone.
        if (!item.Url!.StartsWith("-")) item.Url = "-" + item.Url;
        Save();
        RenderBoard();
    }

    private void ReactivateLinkItem(LinkItem item)
    {
        if (string.IsNullOrWhiteSpace(item.Url)) return;
        // Only one leading "-" is removed, so "--x" becomes "-x".
        if (item.Url!.StartsWith("-")) item.Url = item.Url.Substring(1);
        Save();
        RenderBoard();
    }

    private void InsertLinkBefore(LinkColumn col, LinkItem item)
    {
        var idx = col.Items.IndexOf(item);
        if (idx < 0) return;
        // The placeholder takes the item's position, which pushes the clicked item down by one.
        var newItem = new LinkItem { Label = "予約" };
        col.Items.Insert(idx, newItem);
        Save();
        RenderBoard();
    }

    private void MoveItemUp(LinkColumn col, LinkItem item)
    {
        var idx = col.Items.IndexOf(item);
        // Also covers idx -1 (item not found), so nothing changes.
        if (idx <= 0) return;
        col.Items.RemoveAt(idx);
        col.Items.Insert(idx - 1, item);
        Save();
        RenderBoard();
    }

    private void MoveItemDown(LinkColumn col, LinkItem item)
    {
        var idx = col.Items.IndexOf(item);
        // Moving down does nothing for a missing item or for the last one.
        if (idx < 0 || idx >= col.Items.Count - 1) return;
        col.Items.RemoveAt(idx);
        col.Items.Insert(idx + 1, item);
        Save();
        RenderBoard();
    }

    private void MoveItemToTop(LinkColumn col, LinkItem item)
    {
        var idx = col.Items.IndexOf(item);
        if (idx <= 0) return;
        col.Items.RemoveAt(idx);
        col.Items.Insert(0, item);
        Save();
        RenderBoard();
    }

    private void MoveItemToBottom(LinkColumn col, LinkItem item)
    {
        var idx = col.Items.IndexOf(item);
        if (idx < 0 || idx >= col.Items.Count - 1) return;
        col.Items.RemoveAt(idx);
        // Removing and then appending moves the item to the end of the list.
        col.Items.Add(item);
        Save();
        RenderBoard();
    }

    private void DeleteLinkItem(LinkColumn col, LinkItem item)
    {
        var confirm = "「" + item.Label + "」を完全に削除しますか?\n\n"
            + "通常は「廃止化」を推奨します (位置とラベルが残ります)。";
        if (MessageBox.Show(this, confirm, "リンク削除", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
            != DialogResult.Yes)
        {
            return;
        }
        // Removal is by reference, so another item with the same content is not affected.
        col.Items.Remove(item);
        Save();
        RenderBoard();
    }
}

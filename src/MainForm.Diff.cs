/*
 * Lists the link items whose on-disk version would be lost if the in-memory board were written
 * over the file. Save calls it before it overwrites a file that changed on disk since it was
 * loaded. Items are paired by column and item position, and each pair is compared by its
 * System.Text.Json serialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CaldaVio;

public partial class MainForm
{
    /// <summary>
    /// ディスク上のファイルと in-memory の差分を列挙する (誤 Overwrite 防止)。
    /// ディスク側の各項目を同位置の in-memory 項目と JSON シリアライズ結果で比較する。
    /// </summary>
    private static List<string> ComputeDiskMemoryDifferences(string diskPath, LinkBoard inMemoryBoard)
    {
        var list = new List<string>();
        // An exception ends the scan and returns the entries gathered so far. If the file cannot
        // be loaded, the list is empty.
        try
        {
            var onDisk = AppSettings.LoadBoard(diskPath);

            // disk にあるが in-memory の内容と異なる (または存在しない) 項目
            var maxCols = Math.Max(onDisk.Columns.Count, inMemoryBoard.Columns.Count);
            for (var ci = 0; ci < maxCols; ci++)
            {
                var diskCol = ci < onDisk.Columns.Count ? onDisk.Columns[ci] : null;
                var memCol = ci < inMemoryBoard.Columns.Count ? inMemoryBoard.Columns[ci] : null;
                var maxItems = Math.Max(diskCol?.Items.Count ?? 0, memCol?.Items.Count ?? 0);
                for (var i = 0; i < maxItems; i++)
                {
                    var diskItem = diskCol is not null && i < diskCol.Items.Count ? diskCol.Items[i] : null;
                    var memItem = memCol is not null && i < memCol.Items.Count ? memCol.Items[i] : null;
                    // Positions with no disk item are skipped, so items that exist only in memory
                    // are never reported.
                    if (diskItem is null) continue;
                    // Matching is by position, not identity. Inserting one item at the top in
                    // memory shifts every later item, so each of them is reported even if its
                    // content is unchanged.
                    var isDiff = memItem is null
                                 || JsonSerializer.Serialize(diskItem)
                                    != JsonSerializer.Serialize(memItem);
                    if (isDiff)
                    {
                        // diskCol cannot be null here, because a disk item was found in it.
                        var hdr = !string.IsNullOrEmpty(diskCol!.Header) ? $"カラム {ci + 1} ({diskCol.Header})" : $"カラム {ci + 1}";
                        list.Add(hdr + ": " + diskItem.Label);
                    }
                }
            }
        }
        catch
        {
            // 読み込み不能時は差分なしとして扱う
        }
        return list;
    }
}

/*
 * Holds a module's texture state as a kind plus a fixed 100-slot color array; both constructors
 * allocate the array first, then clear it, set the on kind, or copy from another instance.
 */
using UnityEngine;

/// <summary>
/// モジュールテクスチャ状態
/// </summary>
[System.Serializable]
public class ModuleStyle
{
    public int[] colors;

    /// <summary>
    /// モジュールの種別
    /// </summary>
    public TexKinds texKind = TexKinds.on;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="isClear"></param>
    public ModuleStyle(bool isClear)
    {
        colors = new int[100];

        if (isClear)
        {
            Clear();
        }
        else
        {
            texKind = TexKinds.on;
        }
    }

    // ディープコピー
    public ModuleStyle(ModuleStyle source)
    {
        colors = new int[100];
        CopyFrom(source);
    }

    public void CopyFrom(ModuleStyle source)
    {
        texKind = source.texKind;
        // Copies as many elements as this array holds, so a source array shorter than 100 makes
        // Array.Copy throw.
        System.Array.Copy(source.colors, colors, this.colors.Length);
    }

    /// <summary>
    /// クリア
    /// </summary>
    public void Clear()
    {
        texKind = TexKinds.parent;
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = -1;
        }
    }
}

// Stand-in for TextMesh Pro's font asset (TMPro.TMP_FontAsset): not Unity's code; it holds its fallback fonts and no glyph data.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        // The stand-in keeps no glyph or atlas data, so there is nothing to clear.
        public void ClearFontAssetData(bool setAtlasSizeToZero = false) { }
    }
}

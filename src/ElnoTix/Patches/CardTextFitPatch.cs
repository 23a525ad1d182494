using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace ElnoTix.Patches;

// Postfix on the game's DrawCard that fits card copy to its boxes: the
// title, the description and the stat lines are shrunk where they would
// not fit. Only this assembly's cards are touched, and nothing synced is
// written.
[HarmonyPatch(typeof(CardInfoDisplayer), "DrawCard")]
internal static class CardTextFitPatch
{
    // Smallest scale any line is shrunk to.
    private const float MinScale = 0.55f;
    // Reference lengths for the length fallback.
    private const int TitleChars = 14;
    /// <summary>
    /// Reference lengths for the length fallback: labels up to 14 visible characters keep their
    /// full size, and amounts up to 6.
    /// </summary>
    private const int LabelChars = 14;
    private const int AmountChars = 6;
    private const int DescriptionChars = 70;

    /// <summary>
    /// Each flag is set once and never reset: only the first exception and the first card's
    /// diagnostics are logged per session.
    /// </summary>
    private static bool warned;
    private static bool logged;

    // The base size this patch rescales from: the maximum when autosizing
    // is on, the font size otherwise. Captured once per text object so a
    // repeated DrawCard does not take an already shrunken size as its base.
    // Cleared wholesale past a cap so entries cannot pile up.
    private static readonly Dictionary<int, float> BaseSizes = new Dictionary<int, float>();

    private static void Postfix(CardInfoDisplayer __instance, CardInfoStat[] stats)
    {
        try
        {
            if (__instance == null || !IsOwnCard(__instance.transform))
                return; // not one of this assembly's cards
            // With four or more stats the description is allowed two lines instead of three,
            // leaving room for the stat grid.
            FitCard(__instance, stats != null ? stats.Length : 0);
        }
        catch (Exception ex)
        {
            Warn(ex);
        }
    }

    private static void Warn(Exception e)
    {
        if (warned)
            return;
        warned = true;
        Plugin.Log?.LogWarning("Card text fit skipped: " + e);
    }

    // Fit only our cards: walk up to eight parents looking for a CustomCard,
    // either on the object itself or on its CardInfo's source card.
    private static bool IsOwnCard(Transform t)
    {
        Assembly own = typeof(CardTextFitPatch).Assembly;
        // The first CustomCard found decides the result, so a nearer CustomCard from another
        // assembly stops the search with false.
        for (int i = 0; t != null && i < 8; i++, t = t.parent)
        {
            var card = t.GetComponent<CustomCard>();
            if (card != null)
                return card.GetType().Assembly == own;
            var info = t.GetComponent<CardInfo>();
            if (info != null && info.sourceCard != null)
            {
                var src = info.sourceCard.GetComponent<CustomCard>();
                if (src != null)
                    return src.GetType().Assembly == own;
            }
        }
        return false;
    }

    // ── one card ────────────────────────────────────────────────────────

    private static void FitCard(CardInfoDisplayer d, int statCount)
    {
        // Diagnostics for the first card only.
        StringBuilder log = logged ? null : new StringBuilder();

        // Title, description and stats each sit in their own try, so a failure in one does not
        // block the others.
        try
        {
            if (d.nameText != null && !string.IsNullOrEmpty(d.nameText.text))
            {
                float s = MeasureLine(d.nameText, TitleChars, -1f, log, "title");
                ApplyLine(d.nameText, s, true);
            }
        }
        catch (Exception ex) { Warn(ex); }

        try
        {
            TextMeshProUGUI effect = d.effectText;
            if (effect != null && effect.gameObject.activeSelf && !string.IsNullOrEmpty(effect.text))
                FitDescription(effect, statCount >= 4 ? 2 : 3, log);
        }
        catch (Exception ex) { Warn(ex); }

        try
        {
            if (d.grid != null)
                FitStats(d, log);
        }
        catch (Exception ex) { Warn(ex); }

        if (log != null)
        {
            logged = true;
            string layout = "none";
            try
            {
                if (d.grid != null)
                {
                    LayoutGroup lg = d.grid.GetComponent<LayoutGroup>();
                    if (lg != null)
                        layout = lg.GetType().Name;
                }
            }
            catch { }
            Plugin.Log?.LogInfo("Card text fit active (DrawCard postfix). First card: grid layout "
                                + layout + "; " + log);
        }
    }

    private static void FitStats(CardInfoDisplayer d, StringBuilder log)
    {
        var labels = new List<TMP_Text>();
        var amounts = new List<TMP_Text>();
        Transform g = d.grid.transform;
        for (int i = 0; i < g.childCount; i++)
        {
            Transform c = g.GetChild(i);
            // Rows that are inactive or have fewer than two children cannot hold a label and
            // amount pair, so they are skipped.
            if (c == null || !c.gameObject.activeSelf || c.childCount < 2)
                continue;
            // Skip the displayer's own children that are not stat rows.
            if (d.statObject != null && c.gameObject == d.statObject)
                continue;
            if (d.chargeObj != null && c.gameObject == d.chargeObj)
                continue;
            if (d.effectText != null && c == d.effectText.transform)
                continue;
            // Child 0 is the label, child 1 the amount.
            var label = c.GetChild(0).GetComponent<TMP_Text>();
            var amount = c.GetChild(1).GetComponent<TMP_Text>();
            if (label == null || amount == null)
                continue;
            labels.Add(label);
            amounts.Add(amount);
        }
        if (labels.Count == 0)
            return;

        // Labels are measured against 60% of the row width and amounts against 40%.
        FitUniform(labels, LabelChars, 0.6f, log, "stat label");
        FitUniform(amounts, AmountChars, 0.4f, log, "stat amount");
    }

    // One size for a whole column: the column is rendered at the smallest
    // per-entry fit, so every entry in it lines up at the same size.
    private static void FitUniform(
        List<TMP_Text> texts, int refChars, float rowShare,
        StringBuilder log, string what)
    {
        float minScale = 1f;
        var pairs = new List<KeyValuePair<TMP_Text, float>>();
        for (int i = 0; i < texts.Count; i++)
        {
            TMP_Text t = texts[i];
            if (t == null || string.IsNullOrEmpty(t.text))
                continue;
            // BaseSize is cached, so each entry is scaled from its authored size and not from a
            // size this patch shrank earlier.
            float baseSize = BaseSize(t);
            if (baseSize <= 0f)
                continue;
            // A content-driven cell says nothing about the room the copy
            // has, so measure against the row's share of its parent width.
            float widthOverride = -1f;
            if (WidthIsContentDriven(t.rectTransform))
            {
                var row = t.rectTransform.parent as RectTransform;
                if (row != null)
                {
                    var hog = row.GetComponent<HorizontalOrVerticalLayoutGroup>();
                    // Example: a row 200 wide with padding 10 and spacing 10 gives labels
                    // (200-20)*0.6 = 108.
                    widthOverride = (row.rect.width - (hog != null ? hog.padding.horizontal + hog.spacing : 0f))
                                    * rowShare;
                }
            }
            float minPx = MeasureLine(t, refChars, widthOverride, i == 0 ? log : null, what);
            // The column's scale is the smallest ratio found, so the longest entry decides the
            // size for all of them.
            minScale = Mathf.Min(minScale, minPx / baseSize);
            pairs.Add(new KeyValuePair<TMP_Text, float>(t, baseSize));
        }
        // An empty column leaves minScale at 1, so no entry is changed.
        foreach (KeyValuePair<TMP_Text, float> p in pairs)
            ApplyLine(p.Key, p.Value * minScale, false);
    }

    // ── one line ────────────────────────────────────────────────────────

    // The font size the line needs, measured against its usable width
    // where that is known and by a length heuristic where it is not.
    private static float MeasureLine(TMP_Text t, int refChars, float widthOverride,
                                     StringBuilder log, string what)
    {
        float baseSize = BaseSize(t);
        string text = t.text;
        float width = widthOverride > 0f ? widthOverride : UsableWidth(t.rectTransform, t);
        bool measured;
        float px;
        // Autosize is switched off and the base size restored before measuring, so an earlier
        // shrink cannot distort the preferred width.
        t.enableAutoSizing = false;
        t.fontSize = baseSize;
        // Widths up to 1.5 times the font size are treated as not laid out yet, and the length
        // fallback is used.
        if (width > baseSize * 1.5f)
        {
            float preferred = t.GetPreferredValues(text, float.PositiveInfinity,
                                                   float.PositiveInfinity).x;
            if (preferred > 0.01f)
            {
                // Aims at 97% of the width to leave some slack. Example: width 100, preferred 150
                // gives 100*0.97/150 = 0.65 of the base size.
                px = baseSize * Mathf.Clamp(width * 0.97f / preferred, MinScale, 1f);
                measured = true;
                // The estimate can still be a little over; step down until
                // the line fits or the floor is reached.
                for (int guard = 0; guard < 6 && px > baseSize * MinScale + 0.01f;
                     px = Mathf.Max(baseSize * MinScale, px * 0.95f), guard++)
                {
                    // At most six 5% steps, never going below the MinScale floor.
                    t.fontSize = px;
                    if (t.GetPreferredValues(text, float.PositiveInfinity,
                                             float.PositiveInfinity).x <= width)
                        break;
                }
            }
            else
            {
                px = baseSize * HeuristicScale(text, refChars);
                measured = false;
            }
        }
        else
        {
            // No measurable width yet (inactive or not yet laid out).
            px = baseSize * HeuristicScale(text, refChars);
            measured = false;
        }
        // The font size is put back to the base here; ApplyLine sets the final size afterwards.
        t.fontSize = baseSize;

        if (log != null)
            log.Append(" " + what + " '" + Trim(text) + "' w " + width.ToString("0.#")
                       + " base " + baseSize.ToString("0.#") + " -> " + px.ToString("0.#")
                       + (measured ? "" : " (by length)") + ";");
        return px;
    }

    // Render a line at its size. Lines without a measurable fixed width
    // keep the size just set; a title that does not fit and has room to
    // grow wraps; a height-bound line autosizes within its rect.
    private static void ApplyLine(TMP_Text t, float size, bool isTitle)
    {
        float baseSize = BaseSize(t);
        // Every line stays between 55% of its base size and the base size itself.
        size = Mathf.Clamp(size, baseSize * MinScale, baseSize);
        string text = t.text;
        t.enableAutoSizing = false;
        t.fontSize = size;

        float width = UsableWidth(t.rectTransform, t);
        // Without a real fixed width the fit checks below mean nothing, so the size just set is
        // kept.
        if (width <= baseSize * 1.5f || WidthIsContentDriven(t.rectTransform))
            return;

        bool fitsNatural = t.GetPreferredValues(text,
            float.PositiveInfinity, float.PositiveInfinity).x <= width + 0.5f;
        bool bound = HeightIsBound(t, baseSize);
        // A title that is too wide and not limited in height wraps at its chosen size instead of
        // shrinking further.
        if (isTitle && !fitsNatural && !bound)
        {
            t.enableWordWrapping = true;
            return;
        }
        t.enableWordWrapping = false;
        if (bound)
        {
            // In a height-bound rect, TMP autosize can only go down from the chosen size to the
            // floor, and anything still too long ends in an ellipsis.
            t.fontSizeMax = size;
            t.fontSizeMin = Mathf.Min(size, baseSize * MinScale);
            t.enableAutoSizing = true;
            t.overflowMode = TextOverflowModes.Ellipsis;
        }
    }

    // The description wraps to its usable width and shrinks until it fits
    // either the given number of lines or, when its rect bounds the height,
    // the rect's own height.
    private static void FitDescription(TMP_Text t, int maxLines,
                                       StringBuilder log)
    {
        float baseSize = BaseSize(t);
        if (baseSize <= 0f)
            return;
        string text = t.text;
        RectTransform rt = t.rectTransform;
        float width = UsableWidth(rt, t);
        t.enableAutoSizing = false;
        t.enableWordWrapping = true;
        t.fontSize = baseSize;

        float target;
        bool bound = false;
        string mode;
        // A description needs at least three times its font size in width to be measured.
        if (width > baseSize * 3f)
        {
            float perLine = t.GetPreferredValues(text, float.PositiveInfinity,
                                                 float.PositiveInfinity).y;
            // When the text measures to no height, one line is taken as 1.2 times the font size.
            if (perLine <= 0.01f)
                perLine = baseSize * 1.2f;
            float limit = perLine * maxLines;
            // A height-bound rect overrides the line-count estimate.
            if (HeightIsBound(t, baseSize))
            {
                bound = true;
                // The rect's inner height replaces the line-count limit, since the box itself is
                // the real bound.
                limit = rt.rect.height - t.margin.y - t.margin.w;
            }
            target = baseSize;
            // Steps down by 2.5% of the base, so there are at most 18 steps to the 55% floor.
            float step = baseSize * 0.025f;
            float floor = baseSize * MinScale;
            while (target > floor + 0.001f)
            {
                t.fontSize = target;
                if (t.GetPreferredValues(text, width, float.PositiveInfinity).y
                    <= limit + 0.5f)
                    break;
                target = Mathf.Max(floor, target - step);
            }
            mode = bound ? ("rect " + width.ToString("0.#") + "x" + limit.ToString("0.#"))
                         : ("w " + width.ToString("0.#") + ", " + maxLines + " lines");
        }
        else
        {
            // Width not measurable: bounded length fallback.
            int len = VisibleLength(text);
            // Square-root falloff: 280 visible characters give sqrt(DescriptionChars/280) = 0.5, which is
            // clamped up to 0.55.
            target = baseSize * Mathf.Clamp(Mathf.Sqrt((float)DescriptionChars / Mathf.Max(1, len)),
                                            MinScale, 1f);
            mode = "by length";
        }
        t.fontSize = target;
        if (bound)
        {
            t.fontSizeMax = target;
            t.fontSizeMin = Mathf.Min(target, baseSize * MinScale);
            t.enableAutoSizing = true;
            t.overflowMode = TextOverflowModes.Ellipsis;
        }

        if (log != null)
            log.Append(" description (" + VisibleLength(text) + " chars, " + mode + ") base "
                       + baseSize.ToString("0.#") + " -> " + target.ToString("0.#")
                       + (bound ? " autosize" : "") + ";");
    }

    // ── sizing inputs ───────────────────────────────────────────────────

    // The size the text was authored at, remembered per text object so the
    // scale stays stable across repeated draws.
    private static float BaseSize(TMP_Text t)
    {
        int id = t.GetInstanceID();
        float cached;
        if (BaseSizes.TryGetValue(id, out cached))
            return cached;
        // With autosize on, fontSize is the size TMP last chose, so fontSizeMax is the authored
        // size.
        cached = t.enableAutoSizing && t.fontSizeMax > 0f ? t.fontSizeMax : t.fontSize;
        // Clearing only drops cached bases. A text that has already been shrunk gets its current
        // size recorded as its base when it is next seen.
        if (BaseSizes.Count > 4096)
            BaseSizes.Clear();
        BaseSizes[id] = cached;
        return cached;
    }

    // The width the layout offers this text: the grid's cell width when the
    // parent is an enabled grid, the parent's width minus its padding when a
    // vertical layout controls child width, else the rect's own width; less
    // the text's horizontal margins.
    private static float UsableWidth(RectTransform rt, TMP_Text t)
    {
        float width = rt.rect.width;
        var parent = rt.parent as RectTransform;
        if (parent != null)
        {
            var grid = parent.GetComponent<GridLayoutGroup>();
            if (grid != null && grid.enabled)
                width = grid.cellSize.x;
            else if (parent.GetComponent<VerticalLayoutGroup>() is { enabled: true } vlg
                     && vlg.childControlWidth)
                width = parent.rect.width - vlg.padding.horizontal;
        }
        return width - t.margin.x - t.margin.z;
    }

    private static bool WidthIsContentDriven(RectTransform rt)
    {
        var fitter = rt.GetComponent<ContentSizeFitter>();
        if (fitter != null && fitter.enabled
            && fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained)
            return true;
        Transform parent = rt.parent;
        if (parent == null)
            return false;
        var hlg = parent.GetComponent<HorizontalLayoutGroup>();
        // An HLG that controls child width sets widths from content, so the rect does not say how
        // much room there is.
        return hlg != null && hlg.enabled && hlg.childControlWidth;
    }

    // Whether the text's own rect bounds its height: not when a fitter or a
    // vertical layout sizes it, otherwise when the rect is at least about
    // as tall as the copy needs at its base size.
    private static bool HeightIsBound(TMP_Text t, float baseSize)
    {
        RectTransform rt = t.rectTransform;
        var fitter = rt.GetComponent<ContentSizeFitter>();
        if (fitter != null && fitter.enabled
            && fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained)
            return false;
        Transform parent = rt.parent;
        if (parent != null)
        {
            var vlg = parent.GetComponent<VerticalLayoutGroup>();
            if (vlg != null && vlg.enabled && vlg.childControlHeight)
                return false;
        }
        float rectHeight = rt.rect.height - t.margin.y - t.margin.w;
        float saved = t.fontSize;
        t.fontSize = baseSize;
        float needed = t.GetPreferredValues(t.text,
            float.PositiveInfinity, float.PositiveInfinity).y;
        t.fontSize = saved;
        // The 0.95 lets a rect slightly shorter than the text still count as binding the height; a
        // zero measurement never counts.
        return needed > 0.01f && rectHeight >= needed * 0.95f;
    }

    // Length fallback: shrink in proportion once the copy passes its
    // reference length.
    private static float HeuristicScale(string text, int refChars)
    {
        int len = VisibleLength(text);
        if (len > refChars)
            return Mathf.Clamp((float)refChars / len, MinScale, 1f);
        return 1f;
    }

    // Character count without rich-text tags.
    private static int VisibleLength(string s)
    {
        if (string.IsNullOrEmpty(s))
            return 0;
        int n = 0;
        bool tag = false;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            // Everything from '<' to the next '>' is treated as a tag. A '<' with no closing '>'
            // hides the rest of the string.
            if (c == '<') { tag = true; continue; }
            if (c == '>' && tag) { tag = false; continue; }
            if (!tag) n++;
        }
        return n;
    }

    private static string Trim(string s)
    {
        if (s == null)
            return "";
        return s.Length > 24 ? s.Substring(0, 24) + "..." : s;
    }
}

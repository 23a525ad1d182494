// Stand-in for TextMeshPro's text components: values held, preferred size measured with a plain fixed-width model.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

/// <summary>
/// Holds only Overflow and Ellipsis, while TextMeshPro's enum also has Masking, Truncate,
/// ScrollRect, Page and Linked.
/// </summary>
public enum TextOverflowModes
{
    Overflow = 0,
    Ellipsis = 1
}

public abstract class TMP_Text : MaskableGraphic
{
    // Measuring model: every visible character is this many font sizes wide; a line is LineHeight font sizes tall.
    private const float CharWidth = 0.55f;
    private const float LineHeight = 1.2f;

    public virtual string text { get; set; } = "";
    public float fontSize { get; set; } = 36f;
    public float fontSizeMin { get; set; } = 18f;
    public float fontSizeMax { get; set; } = 72f;
    public bool enableAutoSizing { get; set; }
    public bool enableWordWrapping { get; set; } = true;
    public TextOverflowModes overflowMode { get; set; }
    public Vector4 margin { get; set; }
    public bool richText { get; set; } = true;

    // Rich-text tags are dropped; lines break at '\n' and, when wrapping with a finite width, between words.
    public Vector2 GetPreferredValues(string text, float width, float height)
    {
        float horizontal = margin.x + margin.z;
        float vertical = margin.y + margin.w;
        string plain = Plain(text);
        if (plain.Length == 0)
            return new Vector2(horizontal, vertical);
        float charW = CharWidth * fontSize;
        bool wrap = enableWordWrapping && !float.IsInfinity(width);
        int maxChars = wrap ? Math.Max(1, (int)Math.Floor((width - horizontal) / charW + 1e-4)) : int.MaxValue;
        var lines = new List<int>();
        foreach (string paragraph in plain.Split('\n'))
            Wrap(paragraph, maxChars, lines);
        int longest = 0;
        foreach (int n in lines)
            longest = Math.Max(longest, n);
        return new Vector2(longest * charW + horizontal, lines.Count * LineHeight * fontSize + vertical);
    }

    private string Plain(string s)
    {
        if (string.IsNullOrEmpty(s))
            return "";
        s = s.Replace("\r", "");
        if (!richText)
            return s;
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            // Any text from '<' to the next '>' is dropped as a tag, and only br yields a line
            // break; TextMeshPro removes only tags it recognizes and shows any other bracketed
            // text as written.
            int close = s[i] == '<' ? s.IndexOf('>', i + 1) : -1;
            if (close < 0)
            {
                sb.Append(s[i]);
                continue;
            }
            string tag = s.Substring(i + 1, close - i - 1).Trim().ToLowerInvariant();
            if (tag == "br")
                sb.Append('\n');
            i = close;
        }
        return sb.ToString();
    }

    // Greedy word wrap; adds each line's visible length (trailing spaces dropped, long words split).
    private static void Wrap(string paragraph, int maxChars, List<int> lines)
    {
        if (paragraph.Length <= maxChars)
        {
            lines.Add(paragraph.TrimEnd(' ').Length);
            return;
        }
        int line = 0;
        foreach (string word in paragraph.Split(' '))
        {
            int len = word.Length;
            if (line > 0 && line + 1 + len <= maxChars)
            {
                line += 1 + len;
                continue;
            }
            if (line > 0 || lines.Count > 0 && len == 0)
                lines.Add(line);
            while (len > maxChars)
            {
                lines.Add(maxChars);
                len -= maxChars;
            }
            line = len;
        }
        lines.Add(line);
    }
}

public class TextMeshProUGUI : TMP_Text
{
}

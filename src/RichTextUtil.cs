/// <summary>
/// Wraps a string in rich-text tags for italic, bold, size or color, and returns an empty string
/// for null or empty input instead of an empty tag pair; the {n:G} format leaves strings unchanged
/// and prints the size plainly, so Size(20, "Hi") gives "&lt;size=20&gt;Hi&lt;/size&gt;".
/// </summary>
public static class RichTextUtil
{
    public static string Italic(string value)
    {
        if (value == null || value.Length == 0)
        {
            return string.Empty;
        }

        return string.Format("<i>{0:G}</i>", value);
    }

    public static string Bold(string value)
    {
        if (value == null || value.Length == 0)
        {
            return string.Empty;
        }

        return string.Format("<b>{0:G}</b>", value);
    }

    public static string Size(int size, string value)
    {
        if (value == null || value.Length == 0)
        {
            return string.Empty;
        }

        return string.Format("<size={0:G}>{1:G}</size>", size, value);
    }

    public static string Color(string color, string value)
    {
        if (value == null || value.Length == 0)
        {
            return string.Empty;
        }

        return string.Format("<color={0:G}>{1:G}</color>", color, value);
    }
}

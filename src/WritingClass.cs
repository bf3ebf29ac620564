namespace PJPaint;

/// <summary>A text entry placed on the picture in a named font, a size in points and an RGB colour.</summary>
internal sealed class WritingClass
{
    public readonly int textX, textY;
    public readonly string textValue, textFont;
    public readonly float textSize;
    public readonly int red, green, blue;

    public WritingClass(int x, int y, string value, string font, float size, int red, int green, int blue)
    {
        textX = x;
        textY = y;
        textValue = value;
        textFont = font;
        textSize = size;
        this.red = red;
        this.green = green;
        this.blue = blue;
    }
}

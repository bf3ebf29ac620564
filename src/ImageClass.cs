namespace PJPaint;

/// <summary>A stamp placed on the picture, drawn with its top-left corner at (imageX, imageY).</summary>
internal sealed class ImageClass
{
    public Bitmap imageValue = null!;
    public string imageFilename = "";
    public int imageX;
    public int imageY;
}

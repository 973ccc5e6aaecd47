/*
 * Lists three horizontal alignments, left, center and right, valued 0 to 2.
 */
namespace PDFLibrary
{
    public enum Align
    {
        LeftAlign = 0,
        CenterAlign = 1,
        RightAlign = 2
    }
}

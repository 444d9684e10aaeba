/*
 * Checks that the square rectangles from MainForm's private GetMasuRect line up with the grid
 * drawn in its embedded board bitmaps, and that every piece bitmap has the expected piece size.
 * For the four corner squares of both the normal and rotated grid images, each edge midpoint must
 * hit an opaque pixel and the centre must be fully transparent. Form coordinates become bitmap
 * coordinates by subtracting boardRect's origin. This holds only because each bitmap's size is
 * first asserted to equal boardRect's.
 */
using System.Drawing;
using System.Reflection;
using Xunit;

namespace Shogidokoro.Tests
{
    public class BoardImageTests
    {
        static T Get<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void SquaresOfTheBoardLieBetweenTheGridLinesOfTheEmbeddedImages()
        {
            using (MainForm form = new MainForm())
            {
                Rectangle board = Get<Rectangle>(form, "boardRect");
                Size komaSize = Get<Size>(form, "komaSize");
                MethodInfo getMasuRect = typeof(MainForm).GetMethod("GetMasuRect", BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (string name in new[] { "masuBitmap", "rotatedMasuBitmap" })
                {
                    Bitmap masu = Get<Bitmap>(form, name);
                    Assert.Equal(board.Size, masu.Size);
                    foreach (int suji in new[] { 1, 9 })
                    {
                        foreach (int dan in new[] { 1, 9 })
                        {
                            Rectangle r = (Rectangle)getMasuRect.Invoke(form, new object[] { suji, dan });
                            int x = r.Left - board.Left, y = r.Top - board.Top;
                            Assert.NotEqual(0, masu.GetPixel(x, y + r.Height / 2).A);
                            Assert.NotEqual(0, masu.GetPixel(x + r.Width, y + r.Height / 2).A);
                            Assert.NotEqual(0, masu.GetPixel(x + r.Width / 2, y).A);
                            Assert.NotEqual(0, masu.GetPixel(x + r.Width / 2, y + r.Height).A);
                            Assert.Equal(0, masu.GetPixel(x + r.Width / 2, y + r.Height / 2).A);
                        }
                    }
                }
                foreach (Bitmap koma in Get<Bitmap[]>(form, "komaBitmaps"))
                {
                    // Some slots in komaBitmaps are null and are skipped.
                    if (koma != null)
                    {
                        Assert.Equal(komaSize, koma.Size);
                    }
                }
            }
        }
    }
}

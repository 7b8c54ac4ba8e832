/*
 * Calls the static methods of BackGroundCompensation.backgroundCompensation by reflection on small
 * built images indexed [y, x], and checks the exact values they return.
 */
using System;
using System.Reflection;
using Xunit;

namespace CellQA4MI.Tests
{
    /// <summary>
    /// The rules of backgroundCompensation, which edge enhancement and background compensation
    /// call with images indexed [y, x].
    /// </summary>
    public class BackgroundCompensationTests
    {
        private static object Call(string name, params object[] args)
        {
            Type type = typeof(frmCellQA4MIViewer).Assembly.GetType("BackGroundCompensation.backgroundCompensation");
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void StdevIsTakenOverTheWindowCutAtTheImageEdge()
        {
            int[,] image = new int[3, 4];
            image[1, 1] = 9;
            // Width 4 and height 3; with 1 the window around a pixel is 3 by 3, cut where it
            // leaves the image.
            int[,] stdev = (int[,])Call("getStdev", image, 4, 3, 1, false);
            Assert.Equal(3, stdev[1, 1]); // 9 and eight 0: sqrt(9 - 1)
            Assert.Equal(4, stdev[0, 0]); // 9 and three 0: sqrt(81 / 4 - 2.25 * 2.25)
            Assert.Equal(3, stdev[1, 0]); // 9 and five 0: sqrt(81 / 6 - 1.5 * 1.5)
            // The window of [1, 3] spans columns 2 and 3 and misses the 9 in column 1, so its
            // pixels are all 0.
            Assert.Equal(0, stdev[1, 3]);
        }

        [Fact]
        public void BackgroundSurfaceIsTheQuadraticFittedToThePixelsAtOrBelowTheThreshold()
        {
            // The surface peaks at 59 (x 7, y 5), so every pixel except the three set to 250 stays
            // at or below the threshold of 100.
            Func<int, int, int> surface = (x, y) => 3 + x + 2 * y + x * x - x * y + y * y;
            int[,] image = new int[6, 8];
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    image[y, x] = surface(x, y);
                }
            }
            image[2, 3] = image[3, 3] = image[2, 4] = 250;
            double[,] background = (double[,])Call("correctBackground", image, 8, 6, false, 100);
            Assert.Equal(6, background.GetLength(0));
            Assert.Equal(8, background.GetLength(1));
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    // The fit ignores the 250 pixels yet gives the surface at those points too, to
                    // six decimals.
                    Assert.Equal(surface(x, y), background[y, x], 6);
                }
            }
        }
    }
}

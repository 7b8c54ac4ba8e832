using System;

namespace BackGroundCompensation
{
    /// <summary>
    /// Local contrast and background surface of a grey image. Images are indexed [y, x] and
    /// xdim is the width.
    /// </summary>
    static class backgroundCompensation
    {
        /// <summary>
        /// The standard deviation of the values in the (2 * radius + 1) square window around
        /// each pixel, rounded; windows are cut at the image edge. The flag is not used.
        /// </summary>
        public static int[,] getStdev(int[,] image, int xdim, int ydim, int radius, bool flag)
        {
            int[,] result = new int[ydim, xdim];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    double sum = 0, sumSquares = 0;
                    int count = 0;
                    for (int j = Math.Max(0, y - radius); j <= Math.Min(ydim - 1, y + radius); j++)
                    {
                        for (int i = Math.Max(0, x - radius); i <= Math.Min(xdim - 1, x + radius); i++)
                        {
                            sum += image[j, i];
                            sumSquares += (double)image[j, i] * image[j, i];
                            count++;
                        }
                    }
                    double mean = sum / count;
                    result[y, x] = (int)Math.Round(Math.Sqrt(Math.Max(0, sumSquares / count - mean * mean)));
                }
            }
            return result;
        }

        /// <summary>
        /// The second-order polynomial surface a + b x + c y + d x^2 + e x y + f y^2 fitted by
        /// least squares to the background, the pixels at or below threshold, and evaluated at
        /// every pixel. A term that the background points cannot determine is left out. The
        /// batch flag is not used.
        /// </summary>
        public static double[,] correctBackground(int[,] image, int xdim, int ydim, bool batch, int threshold)
        {
            const int terms = 6;
            double[,] normal = new double[terms, terms + 1];
            double[] t = new double[terms];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    if (image[y, x] <= threshold)
                    {
                        polynomialTerms(x, y, xdim, ydim, t);
                        for (int r = 0; r < terms; r++)
                        {
                            for (int c = 0; c < terms; c++)
                            {
                                normal[r, c] += t[r] * t[c];
                            }
                            normal[r, terms] += t[r] * image[y, x];
                        }
                    }
                }
            }

            // Gauss-Jordan elimination with partial pivoting on the normal equations; a term
            // without a pivot stays 0.
            double tolerance = 1e-9 * Math.Max(1, normal[0, 0]);
            double[] coefficients = new double[terms];
            int[] pivotColumn = new int[terms];
            int rows = 0;
            for (int c = 0; c < terms; c++)
            {
                int pivot = rows;
                for (int r = rows + 1; r < terms; r++)
                {
                    if (Math.Abs(normal[r, c]) > Math.Abs(normal[pivot, c]))
                    {
                        pivot = r;
                    }
                }
                if (Math.Abs(normal[pivot, c]) < tolerance)
                {
                    continue;
                }
                for (int k = 0; k <= terms; k++)
                {
                    double swap = normal[rows, k];
                    normal[rows, k] = normal[pivot, k];
                    normal[pivot, k] = swap;
                }
                for (int r = 0; r < terms; r++)
                {
                    if (r != rows)
                    {
                        double factor = normal[r, c] / normal[rows, c];
                        for (int k = c; k <= terms; k++)
                        {
                            normal[r, k] -= factor * normal[rows, k];
                        }
                    }
                }
                pivotColumn[rows++] = c;
            }
            for (int r = 0; r < rows; r++)
            {
                coefficients[pivotColumn[r]] = normal[r, terms] / normal[r, pivotColumn[r]];
            }

            double[,] surface = new double[ydim, xdim];
            for (int y = 0; y < ydim; y++)
            {
                for (int x = 0; x < xdim; x++)
                {
                    polynomialTerms(x, y, xdim, ydim, t);
                    for (int k = 0; k < terms; k++)
                    {
                        surface[y, x] += coefficients[k] * t[k];
                    }
                }
            }
            return surface;
        }

        // x and y are scaled to 0..1 so that the normal equations stay well conditioned.
        private static void polynomialTerms(int x, int y, int xdim, int ydim, double[] t)
        {
            double u = (double)x / Math.Max(1, xdim - 1);
            double v = (double)y / Math.Max(1, ydim - 1);
            t[0] = 1;
            t[1] = u;
            t[2] = v;
            t[3] = u * u;
            t[4] = u * v;
            t[5] = v * v;
        }
    }
}

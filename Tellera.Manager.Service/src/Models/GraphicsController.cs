/*
 * Turns stroke data sent as JSON into a PNG image returned as base64 text. GetBase64Png
 * deserializes the JSON into Signature, whose lines hold strokes that are lists of points, and
 * passes it with the requested size to Draw2DLineGraphic. That method joins the points of each
 * stroke with 2-pixel black anti-aliased lines on a white bitmap, encodes the bitmap as PNG in
 * memory and base64-encodes the bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Http;
using System.Web.Script.Serialization;

namespace Tellera.Manager.Service.Models
{
    public class GraphicsController : ApiController
    {
        /// <summary>
        /// JSON çizgi verisinden PNG grafik oluşturur ve base64 olarak döner
        /// </summary>
        [ActionName("GetBase64Png")]
        [HttpGet]
        public static string GetBase64Png([FromUri]string linesGraphicJSON, [FromUri]int width, [FromUri] int height)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            // JavaScriptSerializer maps the JSON member lines to the property, e.g.
            // {"lines":[[[0,0],[10,5]]]} is one stroke of two points.
            Signature model = js.Deserialize<Signature>(linesGraphicJSON);
            return Draw2DLineGraphic(model, width, height);
        }

        private interface I2DLineGraphic
        {
            List<List<List<double>>> lines { get; set; }
        }

        public class Signature : I2DLineGraphic
        {
            public List<List<List<double>>> lines { get; set; }
        }

        private static string Draw2DLineGraphic(I2DLineGraphic lineGraphic, int width, int height)
        {
            byte[] byteImage = null;

            // Bitmap throws ArgumentException when width or height is zero or negative.
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics graphic = Graphics.FromImage(bmp))
                {
                    graphic.SmoothingMode = SmoothingMode.AntiAlias;
                    graphic.Clear(Color.White);
                    Pen pen = new Pen(Color.Black, 2);
                    pen.DashCap = DashCap.Round;
                    Point start = new Point();
                    bool hasStart = false;
                    foreach (List<List<double>> stroke in lineGraphic.lines)
                    {
                        foreach (List<double> loc in stroke)
                        {
                            // Index 0 is x and 1 is y; extra entries are ignored. Math.Round
                            // rounds halves to even, so [10.5, 5.6] gives (10, 6) and [11.5, 2.4]
                            // gives (12, 2).
                            int x = (int) Math.Round(loc[0]);
                            int y = (int) Math.Round(loc[1]);

                            // The first point of a stroke only sets the start, so three points
                            // draw two segments and a single point draws nothing.
                            if (hasStart)
                            {
                                graphic.DrawLine(pen, start, new Point(x, y));
                            }

                            start.X = x;
                            start.Y = y;
                            hasStart = true;
                        }

                        // Clearing the flag stops the next stroke from being joined to this
                        // stroke's last point.
                        hasStart = false;
                    }
                    pen.Dispose();
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    byteImage = ms.ToArray();
                }
            }

            return Convert.ToBase64String(byteImage);
        }
    }
}

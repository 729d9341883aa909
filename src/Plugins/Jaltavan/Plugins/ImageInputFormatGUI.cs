using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Reads a folder of images into a data unit: each image is resampled to one size and becomes
    /// one row of pixel brightness values (0 to 1, row by row). When classes are assigned, only
    /// the classed images are read and each class adds a 0/1 column. The wizard
    /// (<see cref="ImageInputFirst"/>, <see cref="ImageInputPreprocess"/>,
    /// <see cref="ImageInputAssignClass"/>, <see cref="ImageInputEndStage"/>) fills
    /// <see cref="Buffer"/>.
    /// </summary>
    public class ImageInputFormatGUI : Atom, GInputFormat, IPlugin
    {
        static readonly InterpolationMode[] interpolations =
            { InterpolationMode.HighQualityBicubic, InterpolationMode.HighQualityBilinear, InterpolationMode.NearestNeighbor };

        private string path = "";
        private string filter = "*.jpg";
        private string format = "jpg";
        private bool classAss;
        private string[] filePaths = new string[0];
        private Dictionary<string, Bitmap> imageHash = new Dictionary<string, Bitmap>();
        private Dictionary<string, string> imageClass = new Dictionary<string, string>();
        private Size imageSize = new Size(16, 16);
        private bool forceAspect = true;
        private bool compatibility;
        private bool scale = true;
        private Color bgColor = Color.Red;
        private int interpMode;
        private double valPart = 0.15;
        private Matrix buffer;
        private string[] classes = new string[0];
        private bool active = true, dataPending;

        public event AnyEventHandler FinishedLoading;
        public event SingleEventHandler<InputFormat> NewDataPending;

        public ImageInputFormatGUI()
        {
            IDTag = "Images";
        }

        #region Settings
        /// <summary>
        /// The folder the images are read from.
        /// </summary>
        public string Path { get { return path; } set { path = value; } }
        /// <summary>
        /// The file pattern, such as "*.png".
        /// </summary>
        public string Filter { get { return filter; } set { filter = value; } }
        /// <summary>
        /// The file type picked in the wizard, such as "png".
        /// </summary>
        public string Format { get { return format; } set { format = value; } }
        /// <summary>
        /// True when the user assigns a class to the images.
        /// </summary>
        public bool ClassAss { get { return classAss; } set { classAss = value; } }
        public string[] FilePaths { get { return filePaths; } set { filePaths = value; } }
        /// <summary>
        /// The resampled images by file path.
        /// </summary>
        public Dictionary<string, Bitmap> ImageHash { get { return imageHash; } set { imageHash = value; } }
        /// <summary>
        /// The class of each classed image by file path.
        /// </summary>
        public Dictionary<string, string> ImageClass { get { return imageClass; } set { imageClass = value; } }
        public Size ImageSize { get { return imageSize; } set { imageSize = value; } }
        /// <summary>
        /// Keep the aspect ratio of the images when resampling.
        /// </summary>
        public bool ForceAspect { get { return forceAspect; } set { forceAspect = value; } }
        /// <summary>
        /// Fit the whole image, pad with the background colour and use the default interpolation.
        /// </summary>
        public bool Compatibility { get { return compatibility; } set { compatibility = value; } }
        /// <summary>
        /// With the aspect kept: true fits the whole image and pads, false fills the size and
        /// crops.
        /// </summary>
        public bool Scale { get { return scale; } set { scale = value; } }
        public Color BgColor { get { return bgColor; } set { bgColor = value; } }
        /// <summary>
        /// 0 bi-cubic, 1 bi-linear, 2 nearest neighbour.
        /// </summary>
        public int InterpMode { get { return interpMode; } set { interpMode = value; } }
        /// <summary>
        /// The share of the images that goes to the validation set, 0 to 1.
        /// </summary>
        public double ValPart { get { return valPart; } set { valPart = value; } }

        /// <summary>
        /// One row a converted image, in the order the wizard converted them.
        /// </summary>
        public Matrix Buffer
        {
            get { return buffer; }
            set
            {
                buffer = value;
                // The class columns follow the images as they were converted.
                classes = classAss ? new List<string>(new HashSet<string>(imageClass.Values)).ToArray() : new string[0];
                Array.Sort(classes);
            }
        }
        #endregion

        #region Images
        /// <summary>
        /// Loads an image file into a bitmap that does not hold the file open.
        /// </summary>
        public Bitmap LoadImage(string file)
        {
            using (Image img = Image.FromFile(file))
                return new Bitmap(img);
        }

        public Bitmap FixedSize(Bitmap img, int width, int height, bool forceAspect, bool compatibility, bool scale)
        {
            return FixedSize(img, width, height, forceAspect, compatibility, scale, bgColor);
        }

        /// <summary>
        /// The image resampled to width by height. Without the aspect kept it is stretched; with
        /// it, it is fitted inside and padded with background (scale or compatibility), or made to
        /// fill the size with the overflow cut off evenly (crop).
        /// </summary>
        public Bitmap FixedSize(Bitmap img, int width, int height, bool forceAspect, bool compatibility, bool scale, Color background)
        {
            Bitmap ret = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(ret))
            {
                g.InterpolationMode = compatibility ? InterpolationMode.Default : interpolations[interpMode];
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.Clear(background);
                Rectangle dest = new Rectangle(0, 0, width, height);
                if (forceAspect)
                {
                    double fx = (double)width / img.Width, fy = (double)height / img.Height;
                    double f = compatibility || scale ? Math.Min(fx, fy) : Math.Max(fx, fy);
                    int w = (int)Math.Round(img.Width * f), h = (int)Math.Round(img.Height * f);
                    dest = new Rectangle((width - w) / 2, (height - h) / 2, w, h);
                }
                g.DrawImage(img, dest);
            }
            return ret;
        }

        /// <summary>
        /// The brightness of each pixel, 0 for black to 1 for white, row by row.
        /// </summary>
        public double[] BitmapToDoubleRow(Bitmap img)
        {
            double[] row = new double[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    Color c = img.GetPixel(x, y);
                    row[y * img.Width + x] = (c.R + c.G + c.B) / (3 * 255.0);
                }
            return row;
        }
        #endregion

        /// <summary>
        /// Called by the wizard once <see cref="Buffer"/> is set; tells the host to load the unit.
        /// </summary>
        public void OnFinishedLoading()
        {
            OnDataPending();
            if (FinishedLoading != null)
                FinishedLoading(this, new AnyEventArgs(true));
        }

        protected void OnDataPending()
        {
            dataPending = true;
            if (NewDataPending != null)
                NewDataPending(this);
        }

        #region InputFormat Members
        public bool DataPending { get { return dataPending; } }

        public bool Autoload { get { return true; } set { } }

        public void FillData(DataUnit d)
        {
            if (buffer.Data == null || buffer.Rows == 0)
            {
                OnErrorDetected("Image Input", "No images are loaded.", ErrorAlert.Error, ErrorReportStyle.OutOfBand);
                return;
            }
            Matrix m = buffer;
            List<string> names = new List<string>();
            for (int i = 0; i < buffer.Columns; i++)
                names.Add("Pixel" + i);
            if (classes.Length > 0)
            {
                // The classed images were converted in the order of ImageClass.
                Matrix cls = new Matrix(buffer.Rows, classes.Length);
                int r = 0;
                foreach (string c in imageClass.Values)
                    if (r < cls.Rows)
                        cls[r++, Array.IndexOf(classes, c)] = 1;
                m = Matrix.Concat(true, buffer, cls);
                foreach (string c in classes)
                    names.Add("C_" + c);
            }
            // The last share of the images goes to validation.
            int vrows = (int)(m.Rows * valPart);
            Signal[] fill = new Signal[3];
            fill[0] = new NamedSignal(m[0, m.Rows - vrows, 0, Matrix.End], names.ToArray());
            if (vrows > 0)
                fill[1] = new NamedSignal(m[m.Rows - vrows, vrows, 0, Matrix.End], names.ToArray());
            d.InputBuffer = fill;
            dataPending = false;
        }
        #endregion

        #region GInputFormat Members
        public Control Wizard { get { return new ImageInputFirst(this); } }

        /// <summary>
        /// A blank placeholder.
        /// </summary>
        public Image Icon { get { return new Bitmap(32, 32); } }

        public string Name { get { return "Image Input"; } }

        public string Description
        {
            get { return "Reads a folder of images, resampled to one size, one row of pixel brightness per image. Classes can be assigned to the images."; }
        }

        public bool Active { get { return active; } set { active = value; } }

        public IEnumerable<DataUnit> Dependencies { get { return null; } }
        #endregion

        #region XML
        public override XmlDocument ToXml()
        {
            XMLProducer xml = new XMLProducer(guid, typeof(ImageInputFormatGUI), true);
            xml.WriteElementString("Path", path);
            xml.WriteElementString("Filter", filter);
            xml.WriteElementString("Format", format);
            xml.WriteElementString("ClassAss", XmlConvert.ToString(classAss));
            xml.WriteElementString("Width", imageSize.Width);
            xml.WriteElementString("Height", imageSize.Height);
            xml.WriteElementString("ForceAspect", XmlConvert.ToString(forceAspect));
            xml.WriteElementString("Compatibility", XmlConvert.ToString(compatibility));
            xml.WriteElementString("Scale", XmlConvert.ToString(scale));
            xml.WriteElementString("BgColor", bgColor.ToArgb());
            xml.WriteElementString("InterpMode", interpMode);
            xml.WriteElementString("ValPart", valPart);
            foreach (string f in filePaths)
            {
                string c;
                if (imageClass.TryGetValue(f, out c))
                    xml.WriteElementStringWithAtrib("File", f, "Class", c);
                else
                    xml.WriteElementString("File", f);
            }
            if (buffer.Data != null)
                xml.WriteElementMatrix("Buffer", buffer);
            return xml.Close();
        }

        public override void FromXml(XmlDocument doc)
        {
            XmlNode root = XMLProducer.RootNode(doc);
            path = root["Path"].InnerText;
            filter = root["Filter"].InnerText;
            format = root["Format"].InnerText;
            classAss = XmlConvert.ToBoolean(root["ClassAss"].InnerText);
            imageSize = new Size(XmlConvert.ToInt32(root["Width"].InnerText), XmlConvert.ToInt32(root["Height"].InnerText));
            forceAspect = XmlConvert.ToBoolean(root["ForceAspect"].InnerText);
            compatibility = XmlConvert.ToBoolean(root["Compatibility"].InnerText);
            scale = XmlConvert.ToBoolean(root["Scale"].InnerText);
            bgColor = Color.FromArgb(XmlConvert.ToInt32(root["BgColor"].InnerText));
            interpMode = XmlConvert.ToInt32(root["InterpMode"].InnerText);
            valPart = XmlConvert.ToDouble(root["ValPart"].InnerText);
            List<string> files = new List<string>();
            imageClass = new Dictionary<string, string>();
            foreach (XmlNode n in root.SelectNodes("File"))
            {
                files.Add(n.InnerText);
                if (n.Attributes["Class"] != null)
                    imageClass[n.InnerText] = n.Attributes["Class"].Value;
            }
            filePaths = files.ToArray();
            if (root["Buffer"] != null)
                Buffer = XMLProducer.ParseMatrix(root["Buffer"]);
            OnDataPending();
        }
        #endregion
    }
}

/*
 * Describes one image entry for a component type: a label, the image path, an Image object, a
 * size, anchor text and a fixed flag. The Image is assigned through its property; nothing here
 * loads it from the path.
 */
namespace GenericUtilities
{
    public class CustomImage
    {
        string _compType = string.Empty;
        string _label = string.Empty;
        string _imagePath = string.Empty;
        System.Drawing.Image _image;
        int _height;
        int _width;
        string _anchors = string.Empty;
        bool _fixed = false;

        public CustomImage(string compType, string label, string imagePath, int w = 0, int h = 0, string anchors = null, bool xFixed = false)
        {
            _compType = compType;
            _label = label;
            _imagePath = imagePath;
            // A size that is not positive falls back to 100, so w = 0 and w = -5 both give a width
            // of 100.
            _width = w > 0 ? w : 100;
            _height = h > 0 ? h : 100;
            // A null anchors argument replaces the field's empty-string initial value with null.
            _anchors = anchors;
            _fixed = xFixed;
        }

        public string CompType
        {
            get { return _compType; }
            set { _compType = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        /// Read-only, so the path can be given only through the constructor.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
        }

        public System.Drawing.Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public string Anchors
        {
            get { return _anchors; }
            set { _anchors = value; }
        }

        public bool Fixed
        {
            get { return _fixed; }
            set { _fixed = value; }
        }
    }
}

/*
 * Pairs a raw ultrasound frame with its group of marks.
 */
using ZalteTro.ZalteTro;

namespace ZalteTro_CS.Model
{
    public class USImage
    {
        private USRawImage rawImage;
        private USMarkGroup theMarks;
        /// <summary>
        /// Created on first read if it is missing, so callers never get null from this getter, even
        /// after null was passed to a constructor or the setter.
        /// </summary>
        public USRawImage RawImage
        {
            get
            {
                if (rawImage == null)
                {
                    rawImage = new USRawImage();
                }
                return rawImage;
            }
            set
            {
                rawImage = value;
            }
        }

        /// <summary>
        /// Created lazily in the same way as RawImage; an empty group is made on first access.
        /// </summary>
        public USMarkGroup TheMarks
        {
            get
            {
                if (theMarks == null)
                {
                    theMarks = new USMarkGroup();
                }
                return theMarks;
            }
            set
            {
                theMarks = value;
            }
        }

        public USImage()
        {

        }
        public USImage(USRawImage rawImage)
        {
            this.rawImage = rawImage;
        }
        public USImage(USRawImage rawImage, USMarkGroup markGroup)
        {
            this.rawImage = rawImage;
            this.theMarks = markGroup;
        }
    }
}

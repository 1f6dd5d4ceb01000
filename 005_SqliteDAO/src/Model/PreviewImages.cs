/*
 * Groups one attachment id with the id of the image to show and a list of preview row ids.
 */
using System.Collections.Generic;


namespace SqliteDAO.Model {
    public class PreviewImages {
        private int _attachmentID;
        private int _showImageId;
        /// <summary>
        /// Starts as an empty list; the setter swaps in a new list object.
        /// </summary>
        private List<int> previewRowList = new List<int>();


        public int AttachmentID {
            get { return _attachmentID; }
            set { _attachmentID = value; }
        }


        public int ShowImageId {
            get { return _showImageId; }
            set { _showImageId = value; }
        }


        public List<int> PreviewRowList {
            get { return previewRowList; }
            set { previewRowList = value; }
        }
    }
}

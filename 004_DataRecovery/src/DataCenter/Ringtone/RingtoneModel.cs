/*
 * Holds the fields of one ringtone entry as plain settable properties, with ComparePath deriving a
 * normalised key from FilePath for matching entries.
 */
using System;
using DataRecovery.Utilities;
namespace DataRecovery.DataCenter.Ringtone
{
    public class RingtoneModel
    {
        private string _filePath = "";
        private double _fileSize;
        private string _fileName = "";
        private string _name = "";
        private bool _isDeleteData = false;
        private int _duration = 0;

        public bool IsDeleteData
        {
            get { return _isDeleteData; }
            set { _isDeleteData = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public double FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string ComparePath
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return "";
                }
                // Removes both separator kinds and lowercases, so "C:\Tones/A.m4r" and
                // "c:/tones\a.M4R" both give "c:tonesa.m4r"; a null or empty FilePath yields "".
                return FilePath.Replace(@"\", "").Replace(@"/", "").ToLower();
            }
        }
    }
}

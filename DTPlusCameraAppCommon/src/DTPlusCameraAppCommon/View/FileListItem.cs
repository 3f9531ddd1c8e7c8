/*
 * Holds one row of the recorded-file list: a file's path, name, time and sizes, plus a tick state
 * that raises a change notice so a bound check box updates. GetValue reads any property by name as
 * text so the list can be sorted by a column.
 */
using Caliburn.Micro;
using System;

namespace DTPlusCameraAppCommon.View
{
    public class FileListItem : PropertyChangedBase
    {
        public int IndexNumber
        {
            get; set;
        }
        public string FileName
        {
            get; set;
        }
        public string FilePath
        {
            get; set;
        }

        public DateTime LastWriteTime
        {
            get; set;
        }

        public long FileSize
        {
            get; set;
        }
        
        public long DisplayFileSize
        {
            get; set;
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        /// <summary>
        /// Looks up the named public property by reflection and returns its ToString text, so
        /// numbers and dates are compared as text by the caller's sort; an unknown name makes
        /// GetProperty return null and the call throws.
        /// </summary>
        public string GetValue(string propName)
        {
            return this.GetType().GetProperty(propName).GetValue(this, null).ToString();
        }
    }
}

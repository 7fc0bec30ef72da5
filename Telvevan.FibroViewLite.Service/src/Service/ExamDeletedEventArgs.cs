/*
 * Carries the monitor type and the names of deleted files to subscribers of a deletion event. The
 * names are kept as the enumerable passed in, so a lazily built sequence runs again on each read;
 * Type can be changed later, the names cannot.
 */
using Telvevan.Core.Data;
using System;
using System.Collections.Generic;

namespace Telvevan.FibroViewLite.Service
{
    public class ExamDeletedEventArgs : EventArgs
    {
        private ExamMonitorType _type;
        private IEnumerable<string> _fileNames;

        public ExamDeletedEventArgs(ExamMonitorType type, IEnumerable<string> fileNames)
        {
            this.Type = type;
            this.DeletedFileNames = fileNames;
        }

        public ExamMonitorType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }
        public IEnumerable<string> DeletedFileNames
        {
            get
            {
                return this._fileNames;
            }
            private set
            {
                this._fileNames = value;
            }
        }
    }
}

using System;

namespace SharedUserInterface
{
    /// <summary>
    /// FolderType is nullable, so handlers must allow for no folder being reported.
    /// </summary>
    public class JobExecutedEventArgs : EventArgs
    {
        #region FolderType
        /// <summary>
        /// This Property gets and sets the FolderType
        /// </summary>
        public DordaNix.Library.Types.FolderTypeEnum? FolderType { get; set; }
        #endregion
    }
}

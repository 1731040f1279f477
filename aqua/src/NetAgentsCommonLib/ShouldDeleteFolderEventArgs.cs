using System;

namespace NetAgentsCommonLib
{
    /// <summary>
    /// Това е Event Args класа за събитието [WorkDirManager.ShouldDeleteFolder] 
    /// </summary>
    [Serializable]
    public class ShouldDeleteFolderEventArgs : EventArgs
    {
        /// <summary>
        /// Пълен път към папката, за която събитието се изпраща
        /// </summary>
        private string _FolderPath;

        /// <summary>
        /// Тази променлива трябвае да установим с стойност TRUE, за да бъде изтрита папката от [WorkDirManager]
        /// </summary>
        private bool _ShouldDelete;

        /// <summary>
        /// Пълен път към папката, за която събитието се изпраща
        /// </summary>
        public String FolderPath
        {
            get { return _FolderPath; }
            set { _FolderPath = value; }
        }

        /// <summary>
        /// Тази променлива трябвае да установим с стойност TRUE, за да бъде изтрита папката от [WorkDirManager]
        /// </summary>
        public bool ShouldDelete
        {
            get { return _ShouldDelete; }
            set { _ShouldDelete = value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ShouldDeleteFolderEventArgs(String _folderPath)
        {
            _FolderPath = _folderPath;
            // Deletion is opt-out: a handler must set this to false to keep the folder.
            _ShouldDelete = true;
        }
    }
}

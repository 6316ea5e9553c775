namespace RewiredConsts
{
    /// <summary>
    /// Ids of the Rewired actions, by the names the scripts read them with.
    /// </summary>
    public static class Action
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int UIConfirm = 2;
        public const int UICancel = 3;
        public const int UIBack = 4;
        public const int AddAI = 5;
        public const int RemoveAI = 6;
        public const int InviteFriend = 7;
        public const int Paint = 8;
        public const int OpenParameterPanel = 9;
        public const int Remove = 10;
        public const int Copy = 11;
        public const int Undo = 12;
        public const int Redo = 13;
        public const int GridList = 14;
        public const int ToolList = 15;
        public const int ButtonModifier = 16;
        public const int CameraModifier = 17;
        public const int DragCamera = 18;
        public const int ZoomCamera = 19;
        public const int PointerX = 20;
        public const int PointerY = 21;
        public const int CameraX = 22;
        public const int CameraY = 23;
    }
}

namespace ZalteTro_CS.wirelessusg3
{
    /// <summary>
    /// The marks of the frame a viewer shows, with the mark being created and the one selected.
    /// </summary>
    public class USMarkView
    {
        public USMarkGroup theMarks = new USMarkGroup();
        public USMeasure creatingMeasure;
        public USAnnotate creatingAnnotate;
        public USMeasure selectedMeasure;
        public USAnnotate selectedAnnotate;
    }
}

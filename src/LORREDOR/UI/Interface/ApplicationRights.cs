namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// What the user may do in the opened scene.
    /// </summary>
    public class ApplicationRights
    {
        public AccessMode accessMode;
        public bool guidelineContext;
        public bool canCreateComposite;

        public ApplicationRights(bool readWrite, bool guidelineContext, bool canCreateComposite)
        {
            // Only two modes come from here: read and write when readWrite is set, read only
            // otherwise.
            accessMode = readWrite ? AccessMode.READ_AND_WRITE : AccessMode.READ_ONLY;
            this.guidelineContext = guidelineContext;
            this.canCreateComposite = canCreateComposite;
        }
    }
}

/*
 * Declares CFileListBuilder, an empty class whose constructor does nothing.
 */
namespace rage
{
    public class CFileListBuilder
    {
         public CFileListBuilder()
        {
        }
    }
}

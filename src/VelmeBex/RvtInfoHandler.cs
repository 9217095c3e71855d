/*
 * Stores the data model passed in; nothing else uses it here.
 */
namespace VelmeBex
{
    internal class RvtInfoHandler
    {
        private readonly VelmeBexDataModel VelmeBexDataModel;

        public RvtInfoHandler(VelmeBexDataModel VelmeBexDataModel)
        {
            this.VelmeBexDataModel = VelmeBexDataModel;
        }
    }
}

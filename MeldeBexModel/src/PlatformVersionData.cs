/*
 * Keeps the list of PDLs a platform version supports and chooses one of them as the default when
 * it is built.
 */
using System.Collections.Generic;
namespace MeldeBex.Model
{
    public class PlatformVersionData: IPlatformVersionData
    {
        private List<PDL> _supportedPDLs;
        private PDL _defaultPDL;

        public PlatformVersionData(List<PDL> supportedPDLs, PDL defaultPDL)
        {
            _supportedPDLs = supportedPDLs;
            // The given default is kept only if the list contains it; otherwise the first entry is
            // used, and an empty list leaves the enum's default value.
            if (supportedPDLs.Contains(defaultPDL))
            {
                _defaultPDL = defaultPDL;
            }
            else if (supportedPDLs.Count > 0)
            {
                _defaultPDL = supportedPDLs[0];
            }
        }

        public List<PDL> SupportedPDLs
        {
            get { return _supportedPDLs; }
        }

        public PDL DefaultPDL
        {
            get { return _defaultPDL; }
        }
    }
}

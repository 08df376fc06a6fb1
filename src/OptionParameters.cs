/*
 * Implements IXmlParameter; LoadFromFile and SaveToFile take a file name and return without
 * reading or writing anything, and the class holds no state.
 */
using DaltaVia;
using DaltaVia.Helpers;

namespace DaltaVia
{
    public class OptionParameters: IXmlParameter
    {
        #region Private members
        #endregion

        #region Public interface
        #region Load/Save
        public void LoadFromFile(string fileName)
        {
        }
        public void SaveToFile(string fileName)
        {
        }
        #endregion
        #endregion

        #region Constructor/Destructor
        public OptionParameters()
        {
        }
        #endregion
    }
}

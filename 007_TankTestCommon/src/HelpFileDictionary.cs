/*
 * A Dictionary of HelpFile entries keyed by string, with no added members.
 */
using System.Collections.Generic;

namespace TankTest.Common
{
    public class HelpFileDictionary : Dictionary<string, HelpFile>
    {
    }
}

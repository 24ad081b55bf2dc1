/*
 * Pairs a list of strings with a callback that accepts such a list.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class ChangedSettingListData
    {
        public List<string> SettingList;
        public Action<List<string>> DoAction;
    }
}

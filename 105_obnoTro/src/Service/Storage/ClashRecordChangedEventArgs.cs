/*
 * Carries the key, done flag, who marked it and user comment of a changed clash record as
 * immutable event data set once in the constructor.
 */
using System;

namespace obnoTro.Service.Storage;

public class ClashRecordChangedEventArgs : EventArgs
{
    public ClashRecordChangedEventArgs(string key, bool isMarkedDone, string whoMarkedDone, string userComment)
    {
        Key = key;
        IsMarkedDone = isMarkedDone;
        WhoMarkedDone = whoMarkedDone;
        UserComment = userComment;
    }

    public string Key { get; }
    public bool IsMarkedDone { get; }
    public string WhoMarkedDone { get; }
    public string UserComment { get; }
}

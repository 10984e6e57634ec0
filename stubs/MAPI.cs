// Stand-in for Outlook's MAPI, a host that is not rebuilt here: PSTMAPIAssetFolder only keeps
// pointers to these and calls none of their members.

//************************************************
public struct IMAPISession
{
}

//************************************************
public struct IMAPIFolder
{
}

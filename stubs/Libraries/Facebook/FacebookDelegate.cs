// Stands in for the Facebook SDK's FacebookDelegate: the callback of a Graph API call.
public delegate void FacebookDelegate(FBResult result);

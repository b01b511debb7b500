// Stand-in for Easy Save 3 (ES3Serializable): not Easy Save's code; marks a field, private ones included, that ES3 saves with its owner.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ES3Serializable : Attribute
{
}

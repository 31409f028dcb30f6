/*
 * Subclasses ItemListReference without adding members, giving issue lists a distinct type; only
 * the parameterless constructor is available.
 */
#region

using System;

#endregion

namespace Quarizo.Model
{
    [Serializable]
    public class IssueListReference : ItemListReference
    {
    }
}

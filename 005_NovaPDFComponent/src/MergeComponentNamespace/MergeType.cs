/*
 * Three merge types, numbered 0 to 2 in declared order.
 */
using System;

namespace NovaPDFComponent.MergeComponentNamespace
{
    // Merge types
    [Serializable]
    public enum MergeType
    {
        AppendAtTheEnd,
        InsertAtTheBeginning,
        InsertAtPage
    }
}

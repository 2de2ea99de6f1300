/*
 * Graph kinds; XmlEnum fixes their XML text as LiveGraph and OverlayGraph, so renaming a member
 * would not change serialized output.
 */
using System;
using System.Xml.Serialization;

namespace AltaRo.Framework.Model
{
#pragma warning disable SYSLIB0032 // Type or member is obsolete
    [Serializable]
#pragma warning restore SYSLIB0032 // Type or member is obsolete
    public enum EGraph
    {
        [XmlEnum("LiveGraph")]
        LiveGraph,

        [XmlEnum("OverlayGraph")]
        OverlayGraph
    }
}

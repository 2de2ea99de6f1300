/*
 * Payload of GraphParameter.UnitChanged: the axis whose unit changed, its new Unit, and which
 * primary axis it is; all three values are fixed at construction.
 */
using AltaRo.Framework.Enums;
using System;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    public class GraphUnitChangedEventArgs : EventArgs
    {
        public GraphUnitChangedEventArgs(GraphAxis sender, Unit changedUnit, EAxis axis)
        {
            this.Sender = sender;
            this.ChangedUnit = changedUnit;
            this.Axis = axis;

        }
        public GraphAxis Sender { get; private set; }
        public Unit ChangedUnit { get; private set; }
        public EAxis Axis { get; private set; }

    }
}

/*
 * Serializable list of calculations; entries keep insertion order and duplicates are allowed.
 */
using System;
using System.Collections.Generic;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class CalculationCollection : List<ICalculation>
    {
        public CalculationCollection() : base()
        {
        }
    }
}

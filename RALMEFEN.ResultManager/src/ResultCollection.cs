using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// ResultCollection is a proxy for a List_ResultInterface_.
    /// </summary>
    [Serializable]
    public class ResultCollection : List<IResult>
    {
        public ResultCollection() : base()
        {
        }
    }
}

/*
 * A dictionary of result metadata keyed by result Id. The protected constructor lets serialization
 * rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALMEFEN.ResultManager;

[Serializable]
public class ResultMetadataCollection : Dictionary <Guid , IResultMetadata>
{
	protected ResultMetadataCollection ( SerializationInfo info , StreamingContext context ) : base( info ,
		context ) { }

	public ResultMetadataCollection () { }
}

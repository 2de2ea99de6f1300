/*
 * A serializable list of result Guids, used as the dependency list in result metadata.
 */
using System;
using System.Collections.Generic;

namespace RALMEFEN.ResultManager;

[Serializable]
public class ResultIdCollection : List <Guid>
{
}

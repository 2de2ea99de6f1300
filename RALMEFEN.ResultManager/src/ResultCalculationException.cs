/*
 * Exceptions that carry a result error code and, for the constraint subtype, the test parameter
 * that was required; each adds its extra value to the serialization data under a fixed name.
 */
using RALMEFEN.ResultManager.Force;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class ResultCalculationException : Exception
    {
        private readonly EResultError _code;

        /// <summary>
        /// No message is passed to the base, so the default exception message is used and the code
        /// identifies the failure.
        /// </summary>
        public ResultCalculationException(EResultError code)
        {
            _code = code;
        }
        public EResultError Code { get { return _code; } }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", _code);
        }
    }

    [Serializable]
    public class TestConstraintException : ResultCalculationException
    {
        private readonly ETestParameter _constraint;

        /// <summary>
        /// The code is always RequiresTestConstraint; the missing parameter is kept separately.
        /// </summary>
        public TestConstraintException(ETestParameter constraint)
            : base(EResultError.RequiresTestConstraint)
        {
            _constraint = constraint;
        }
        public ETestParameter Constraint { get { return _constraint; } }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Constraint", _constraint);
        }
    }
}

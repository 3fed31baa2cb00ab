using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// An update assignment: the value of the member is read cyclically from its online expression
    /// (a variable, an expression or a constant).
    /// </summary>
    public class UpdateAssignment : Assignment, IUpdateAssignment
    {
        VisuOnlineExpression _visuOnlineExpression;

        /// <summary>
        /// A constant, or the create arguments of a variable (of a dynamic array): the expression
        /// is parsed without parameter resolution.
        /// </summary>
        public void Initialize(long lId, object value, string stCompletePath, IVisualizationData visualizationData, bool bExpressionAllowed, long lSourcePosition, string stType)
        {
            Initialize(lId, value, stCompletePath, bExpressionAllowed, lSourcePosition, stType);
            _visuOnlineExpression = new VisuOnlineExpression(value, (VisualizationData)visualizationData);
        }

        /// <summary>
        /// An online expression of the visualization, resolved against its parameters; errors go to
        /// the message manager unless they are ignored.
        /// </summary>
        public void Initialize(Guid gdOnlineApplication, long lId, object value, string stCompletePath, IVisualisationIEC visualisationIEC, IVisuMessageManager messageManager,
            IVisualizationData visualizationData, long lSourcePosition, TypeClass resultType, bool bIgnoreOnlineExpressionErrors, bool bExpressionAllowed, string stType)
        {
            Initialize(lId, value, stCompletePath, bExpressionAllowed, lSourcePosition, stType);
            _visuOnlineExpression = new VisuOnlineExpression(gdOnlineApplication, value.ToString(), visualisationIEC, messageManager,
                (VisualizationData)visualizationData, lSourcePosition, resultType, bIgnoreOnlineExpressionErrors);
        }

        internal VisuOnlineExpression VisuOnlineExpression
        {
            get { return _visuOnlineExpression; }
        }

        public void ResumeMonitoring()
        {
            _visuOnlineExpression.Resume();
        }

        public void SuspendMonitoring()
        {
            _visuOnlineExpression.Suspend();
        }

        /// <summary>
        /// The same assignment with another expression, monitored by its own online expression.
        /// </summary>
        public override IAssignment CreateCopy(object value)
        {
            UpdateAssignment copy = new UpdateAssignment();
            copy.Initialize(Id, value, CompletePath, ExpressionAllowed, SourcePosition, Type);
            copy.ExactType = ExactType;
            copy._visuOnlineExpression = _visuOnlineExpression.CreateCopy(value.ToString());
            return copy;
        }
    }
}

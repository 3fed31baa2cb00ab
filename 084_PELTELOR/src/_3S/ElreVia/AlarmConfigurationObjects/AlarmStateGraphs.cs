using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using Res = PELTELOR.ElreVia.AlarmConfigurationObjects.Strings;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Factory for IAlarmStateGraph instances.
    /// </summary>
    [TypeGuid("{C36504B4-199A-4042-B83A-0B400253C98A}")]
    internal sealed class AlarmStateGraphFactory : IAlarmStateGraphFactory
    {
        /// <summary>
        /// Creates an IAlarmStateGraph instance according to the specified acknowledge method.
        /// </summary>
        /// <param name="acknowledgeMethod">the acknowledge method</param>
        /// <returns>an instance of IAlarmStateGraph</returns>
        public IAlarmStateGraph CreateInstance(AcknowledgeMethod acknowledgeMethod)
        {
            // An acknowledge method without a case here yields null, so callers must handle a
            // missing graph.
            IAlarmStateGraph stateGraph = null;
            switch (acknowledgeMethod)
            {
                case AcknowledgeMethod.ACK:
                    stateGraph = new StateGraphAck();
                    break;
                case AcknowledgeMethod.REP:
                    stateGraph = new StateGraphRep();
                    break;
                case AcknowledgeMethod.REP_ACK:
                    stateGraph = new StateGraphRepAck();
                    break;
                case AcknowledgeMethod.ACK_REP:
                    stateGraph = new StateGraphAckRep();
                    break;
                case AcknowledgeMethod.ACK_REP_ACK:
                    stateGraph = new StateGraphAckRepAck();
                    break;
            }
            return stateGraph;
        }
    }
    

    /// <summary>
    /// Concrete implementation of the ack-rep-ack acknowledge method.
    /// </summary>
    [TypeGuid("{344C2697-6E18-4110-A787-2FC23F140AE6}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class StateGraphAckRepAck : GenericObject2, IAlarmStateGraph
    {
        /// <summary>
        /// These static arrays are returned without copying and are shared by every instance, so
        /// callers must not write to them.
        /// </summary>
        private static readonly AlarmState[] STATES = new AlarmState[]{
            AlarmState.ACTIVE,
            AlarmState.ACKNOWLEDGED,
            AlarmState.INACTIVEACKNOWLEDGED,
            AlarmState.INACTIVE,
        };
        /// <summary>
        /// Holds the same states and transitions as StateGraphAckRep. The two classes differ only
        /// in type and TypeGuid.
        /// </summary>
        private static readonly AlarmStateTransition[] TRANSITIONS = new AlarmStateTransition[]{
            AlarmStateTransition.Acknowledge,
            AlarmStateTransition.Deactivate,
            AlarmStateTransition.Confirm,
            AlarmStateTransition.Activate,
        };

        /// <summary>
        /// The states associated with the implemented acknowledge method.
        /// </summary>
        public AlarmState[] States
        {
            get { return STATES; }
        }
        /// <summary>
        /// The transitions associated with the implemented acknowledge method.
        /// </summary>
        public AlarmStateTransition[] Transitions
        {
            get { return TRANSITIONS; }
        }
    }


    /// <summary>
    /// Concrete implementation of the ack-rep acknowledge method.
    /// </summary>
    [TypeGuid("{F8AB02B9-E5A3-4361-89ED-28BF5F94F252}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class StateGraphAckRep : GenericObject2, IAlarmStateGraph
    {
        /// <summary>
        /// The static arrays are shared by every instance and returned as they are, so callers must
        /// not write to them.
        /// </summary>
        private static readonly AlarmState[] STATES = new AlarmState[]{
            AlarmState.ACTIVE,
            AlarmState.ACKNOWLEDGED,
            AlarmState.INACTIVEACKNOWLEDGED,
            AlarmState.INACTIVE,
        };
        private static readonly AlarmStateTransition[] TRANSITIONS = new AlarmStateTransition[]{
            AlarmStateTransition.Acknowledge, 
            AlarmStateTransition.Deactivate,
            AlarmStateTransition.Confirm,
            AlarmStateTransition.Activate,
        };

        /// <summary>
        /// The states associated with the implemented acknowledge method.
        /// </summary>
        public AlarmState[] States
        {
            get { return STATES; }
        }
        /// <summary>
        /// The transitions associated with the implemented acknowledge method.
        /// </summary>
        public AlarmStateTransition[] Transitions
        {
            get { return TRANSITIONS; }
        }
    }


    /// <summary>
    /// Concrete implementation of the rep-ack acknowledge method.
    /// </summary>
    [TypeGuid("{3DBD0936-4DD5-4744-B633-2B80B612A773}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class StateGraphRepAck : GenericObject2, IAlarmStateGraph
    {
        /// <summary>
        /// Three states; INACTIVE is not part of this method. ACKNOWLEDGED_DISABLED is present,
        /// unlike in StateGraphRep.
        /// </summary>
        private static readonly AlarmState[] STATES = new AlarmState[]{
            AlarmState.ACTIVE,
            AlarmState.ACKNOWLEDGED,
            AlarmState.INACTIVEACKNOWLEDGED,
        };
        private static readonly AlarmStateTransition[] TRANSITIONS = new AlarmStateTransition[]{
            AlarmStateTransition.Acknowledge, 
            AlarmStateTransition.Deactivate,
            AlarmStateTransition.Confirm,
        };

        /// <summary>
        /// The states associated with the implemented acknowledge method.
        /// </summary>
        public AlarmState[] States
        {
            get { return STATES; }
        }
        /// <summary>
        /// The transitions associated with the implemented acknowledge method.
        /// </summary>
        public AlarmStateTransition[] Transitions
        {
            get { return TRANSITIONS; }
        }
    }


    /// <summary>
    /// Concrete implementation of the rep acknowledge method.
    /// </summary>
    [TypeGuid("{94098865-3C75-4692-A632-89D78E96D150}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class StateGraphRep : GenericObject2, IAlarmStateGraph
    {
        /// <summary>
        /// Only ACTIVE and ACKNOWLEDGED appear. The transitions are the enabled ones only:
        /// ACKNOWLEDGED_ENABLED and INACTIVE_ENABLED.
        /// </summary>
        private static readonly AlarmState[] STATES = new AlarmState[]{
            AlarmState.ACTIVE,
            AlarmState.ACKNOWLEDGED,
        };
        private static readonly AlarmStateTransition[] TRANSITIONS = new AlarmStateTransition[]{
            AlarmStateTransition.Acknowledge,
            AlarmStateTransition.Deactivate,
        };

        /// <summary>
        /// The states associated with the implemented acknowledge method.
        /// </summary>
        public AlarmState[] States
        {
            get { return STATES; }
        }
        /// <summary>
        /// The transitions associated with the implemented acknowledge method.
        /// </summary>
        public AlarmStateTransition[] Transitions
        {
            get { return TRANSITIONS; }
        }
    }


    /// <summary>
    /// Concrete implementation of the ack acknowledge method.
    /// </summary>
    [TypeGuid("{5EAED812-117F-4787-B681-2E3609946C27}")]
    [StorageVersion("3.4.3.0")]
    internal sealed class StateGraphAck : GenericObject2, IAlarmStateGraph
    {
        /// <summary>
        /// Same two states as StateGraphRep, but the transitions are ACKNOWLEDGED_ENABLED and
        /// ACKNOWLEDGED_DISABLED rather than the INACTIVE pair.
        /// </summary>
        private static readonly AlarmState[] STATES = new AlarmState[]{
            AlarmState.ACTIVE,
            AlarmState.ACKNOWLEDGED,
        };
        private static readonly AlarmStateTransition[] TRANSITIONS = new AlarmStateTransition[]{
            AlarmStateTransition.Acknowledge, 
            AlarmStateTransition.Confirm,
        };

        /// <summary>
        /// The states associated with the implemented acknowledge method.
        /// </summary>
        public AlarmState[] States
        {
            get { return STATES; }
        }
        /// <summary>
        /// The transitions associated with the implemented acknowledge method.
        /// </summary>
        public AlarmStateTransition[] Transitions
        {
            get { return TRANSITIONS; }
        }
    }
}

using System;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The data of a status event: its kind, a text, the status and the progress of the step.
    /// </summary>
    public class StatusEventData : EventArgs
    {
        public StatusEventType EventType { get; private set; }
        public string Text { get; private set; }
        public ReturnStatusType CurrentStatus { get; private set; }
        public bool IsRebootNeeded { get; private set; }
        public string PDUName { get; private set; }
        public string Detail { get; private set; }
        public int CurrentStep { get; private set; }
        public int PercentComplete { get; private set; }
        public int TotalPercent { get; private set; }

        /// <summary>
        /// A status event of the given kind only.
        /// </summary>
        public StatusEventData(StatusEventType eventType)
            : this(eventType, string.Empty, ReturnStatusType.NA, false, string.Empty, string.Empty, 0, 0, 0)
        {
        }

        /// <summary>
        /// A full status event.
        /// </summary>
        public StatusEventData(StatusEventType eventType, string text, ReturnStatusType currentStatus, bool isRebootNeeded,
                               string pduName, string detail, int currentStep, int percentComplete, int totalPercent)
        {
            EventType = eventType;
            Text = text;
            CurrentStatus = currentStatus;
            IsRebootNeeded = isRebootNeeded;
            PDUName = pduName;
            Detail = detail;
            CurrentStep = currentStep;
            PercentComplete = percentComplete;
            TotalPercent = totalPercent;
        }
    }

    /// <summary>
    /// The data of a completion event: the operation and its final status.
    /// </summary>
    public class CompletionEventData : EventArgs
    {
        public StatusEventType EventType { get; private set; }
        public ReturnStatusType Status { get; set; }

        /// <summary>
        /// The completion of an operation with its status.
        /// </summary>
        public CompletionEventData(StatusEventType eventType, ReturnStatusType status)
        {
            EventType = eventType;
            Status = status;
        }
    }
}

// Stand-in for Windows Workflow Foundation 3 (System.Workflow.*), which is part of .NET Framework
// on Windows only. It holds the activities that BuildDecorator's designer code uses and the runtime
// calls of a host, and runs a workflow to its end on the caller's thread.
using System.Collections.Generic;
using System.Workflow.ComponentModel;

namespace System.Workflow.ComponentModel
{
    public class Activity
    {
        public string Name { get; set; }

        internal virtual void Execute()
        {
        }
    }

    public class CompositeActivity : Activity
    {
        public List<Activity> Activities { get; } = new List<Activity>();

        public bool CanModifyActivities { get; set; }

        // Children run in order; fault and cancellation handlers stay unrun on a normal run.
        internal override void Execute()
        {
            foreach (var activity in Activities)
            {
                if (!(activity is FaultHandlersActivity) && !(activity is CancellationHandlerActivity))
                    activity.Execute();
            }
        }
    }

    public sealed class FaultHandlersActivity : CompositeActivity
    {
    }

    public sealed class CancellationHandlerActivity : CompositeActivity
    {
    }
}

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity
    {
    }

    public class SequentialWorkflowActivity : SequenceActivity
    {
    }

    // Each branch runs to its end before the next starts, as on the single thread of WF's scheduler.
    public class ParallelActivity : CompositeActivity
    {
    }

    public class CodeActivity : Activity
    {
        public event EventHandler ExecuteCode;

        internal override void Execute()
        {
            ExecuteCode?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime
    {
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            return new WorkflowInstance((Activity)Activator.CreateInstance(workflowType), namedArgumentValues);
        }
    }

    public class WorkflowInstance
    {
        readonly Activity root;
        readonly Dictionary<string, object> namedArgumentValues;

        internal WorkflowInstance(Activity root, Dictionary<string, object> namedArgumentValues)
        {
            this.root = root;
            this.namedArgumentValues = namedArgumentValues;
        }

        // Sets the root's public properties from the arguments, then runs it; an exception gets out.
        public void Start()
        {
            foreach (var argument in namedArgumentValues)
            {
                var property = root.GetType().GetProperty(argument.Key);
                if (property == null)
                    throw new ArgumentException("The workflow has no public property " + argument.Key, "namedArgumentValues");
                property.SetValue(root, argument.Value);
            }
            root.Execute();
        }
    }
}

/*
 * Builds a CodeDOM decorator type that wraps a set of parsed classes and forwards calls to them.
 * The sequential workflow runs one parallel activity whose three branches each fire one handler.
 * One handler adds a readonly field and a constructor parameter for each non-static class, one
 * adds forwarding methods, and one adds forwarding properties for fields and properties. Every
 * handler reads Classes and appends to Decorator.Members, so both must be set before the workflow
 * executes. UseFluency only changes how methods that return their own class are generated.
 */
using Garnoza.Extras;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.CodeDom;
using System.Text;

namespace Garnoza.Workflow
{
	/// <summary>
	/// Runs as a Windows Workflow sequential workflow whose activity tree is built by
	/// InitializeComponent in the constructor.
	/// </summary>
	public sealed class BuildDecorator : SequentialWorkflowActivity
    {
        IEnumerable<DDW.ClassNode> classesValue;
        CodeTypeDeclaration decoratorValue;
        bool useFluencyValue;

        public BuildDecorator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Emits exactly one constructor for the decorator, even when every class is static, in
        /// which case the constructor has no parameters.
        /// </summary>
        void makeContainedItems(object sender, EventArgs e)
        {
            var constructor = new CodeConstructor();
            foreach (var cn in Classes)
            {
                // Static classes have no instance to hold, so they get no field, and makeMethods
                // and makeProps reach their members through the class name instead.
                var isStatic = ((cn.Modifiers & OOL.StorageClassSpec.Static) == OOL.StorageClassSpec.Static);
                if (!isStatic)
                {
                    var memberName = Util.MemberName(cn.Name.Identifier);
                    // Counts the classes that share this identifier. For example, two entries
                    // named Foo give 2, and GenericIndependentIdentifier is then used as the type
                    // name instead of the plain identifier.
                    var cnt = Classes.Where(c => c.Name.Identifier == cn.Name.Identifier).Count();
                    var typeName = cnt == 1 ? cn.Name.Identifier : cn.GenericIndependentIdentifier;
                    var field = new CodeMemberField("readonly " + typeName, memberName);
                    constructor.Parameters.Add(new CodeParameterDeclarationExpression(typeName, memberName));
                    // Each parameter is assigned to the field of the same name, so the field, the
                    // parameter and the forwarding target in makeMethods and makeProps must all
                    // use the same Util.MemberName result.
                    constructor.Statements.Add(new CodeSnippetExpression(string.Format("this.{0} = {0}", memberName)));
                    Decorator.Members.Add(field);
                }
            }
            Decorator.Members.Add(constructor);
        }

        /// <summary>
        /// Adds one public method for each public or assembly method of each class; overloads and
        /// same-named methods across classes are each emitted separately, since nothing here merges
        /// them.
        /// </summary>
        void makeMethods(object sender, EventArgs e)
        {
            // http://msdn.microsoft.com/en-us/library/ms366768.aspx
            foreach (var cn in Classes)
            {
                foreach (var node in cn.Methods)
                {
                    var isPublic = ((node.Modifiers & OOL.StorageClassSpec.Public) == OOL.StorageClassSpec.Public);
                    var isAssembly = ((node.Modifiers & OOL.StorageClassSpec.Assembly) == OOL.StorageClassSpec.Assembly);
                    if (isPublic || isAssembly)
                    {
                        // Only the first of the node's names is used as the method name.
                        var method = new CodeMemberMethod { Name = node.Names[0].GenericIdentifier };
                        var type = (DDW.TypeNode)node.Type;
                        // A method is fluent when it returns its own declaring class and
                        // UseFluency is set. For example, Builder.Add returning Builder becomes a
                        // method returning the decorator type: it calls the wrapped Add, drops its
                        // result and returns this, so chains stay on the decorator.
                        var isFluent = type.GenericIdentifier == cn.Name.Identifier && UseFluency;
                        method.ReturnType = isFluent ? new CodeTypeReference("public " + Decorator.Name) : new CodeTypeReference("public " + type.GenericIdentifier);
                        method.Attributes |= MemberAttributes.Public;
                        var isVoid = type.GenericIdentifier == "void";
                        // Static source methods stay static, which matches calling them through
                        // the class name below.
                        var isStatic = ((node.Modifiers & OOL.StorageClassSpec.Static) == OOL.StorageClassSpec.Static);
                        if (isStatic) method.Attributes |= MemberAttributes.Static;
                        foreach (var p in node.Params)
                        {
                            var arg = new CodeParameterDeclarationExpression(((DDW.TypeNode)p.Type).GenericIdentifier, p.Name);
                            // Ref and out flags are copied so that the forwarded call can repeat
                            // them in its argument list.
                            if ((p.Modifiers & PSC.StorageClassSpec.Ref) == PSC.StorageClassSpec.Ref) arg.Direction |= FieldDirection.Ref;
                            if ((p.Modifiers & PSC.StorageClassSpec.Out) == PSC.StorageClassSpec.Out) arg.Direction |= FieldDirection.Out;
                            method.Parameters.Add(arg);
                        }
                        StringBuilder args = new StringBuilder();
                        // Rebuilds the call's argument list from the declared parameters; for
                        // example, (ref int a, out int b, string c) gives "ref a, out b, c" with
                        // no trailing separator.
                        for (var i = 0; i < method.Parameters.Count; i++)
                        {
                            var arg = method.Parameters[i];
                            if ((arg.Direction & FieldDirection.Ref) == FieldDirection.Ref) args.Append("ref ");
                            if ((arg.Direction & FieldDirection.Out) == FieldDirection.Out) args.Append("out ");
                            args.Append(arg.Name);
                            if (i + 1 != method.Parameters.Count) args.Append(", ");
                        }
                        var ret = string.Empty;
                        // Void methods forward without a return, and fluent ones return this after
                        // the call instead.
                        if (!isVoid && !isFluent) ret = "return ";
                        // Instance calls go through the field added by makeContainedItems, whose
                        // name comes from the same Util.MemberName call.
                        var cname = isStatic ? cn.Name.Identifier : Util.MemberName(cn.Name.Identifier);
                        method.Statements.Add(new CodeSnippetExpression(string.Format("{0}{1}.{2}({3})", ret, cname, node.Names[0].GenericIdentifier, args)));
                        if (isFluent) method.Statements.Add(new CodeSnippetExpression("return this"));
                        Decorator.Members.Add(method);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the public or assembly fields and properties of each class as decorator
        /// properties that forward to the wrapped instance, or to the class itself for static
        /// members.
        /// </summary>
        void makeProps(object sender, EventArgs e)
        {
            foreach (var cn in Classes)
            {
                foreach (var node in cn.Fields)
                {
                    var isPublic = ((node.Modifiers & OOL.StorageClassSpec.Public) == OOL.StorageClassSpec.Public);
                    var isAssembly = ((node.Modifiers & OOL.StorageClassSpec.Assembly) == OOL.StorageClassSpec.Assembly);
                    var isStatic = ((node.Modifiers & OOL.StorageClassSpec.Static) == OOL.StorageClassSpec.Static);
                    if (isPublic || isAssembly)
                    {
                        // Each field becomes a property with both a getter and a setter that read
                        // and write the wrapped field.
                        var prop = new CodeMemberProperty
                        {
                            Name = node.Names[0].GenericIdentifier,
                            Type = new CodeTypeReference(((DDW.TypeNode)node.Type).GenericIdentifier)
                        };
                        // Access here follows the field's own modifiers, unlike the properties
                        // below, which are always marked public.
                        if (isPublic) prop.Attributes |= MemberAttributes.Public;
                        if (isAssembly) prop.Attributes |= MemberAttributes.Assembly;
                        if (isStatic) prop.Attributes |= MemberAttributes.Static;
                        var cname = isStatic ? cn.Name.Identifier : Util.MemberName(cn.Name.Identifier);
                        prop.GetStatements.Add(new CodeSnippetExpression("return " + cname + "." + prop.Name));
                        prop.SetStatements.Add(new CodeSnippetExpression(cname + "." + prop.Name + " = value"));
                        Decorator.Members.Add(prop);
                    }
                }
                foreach (var node in cn.Properties)
                {
                    var isPublic = ((node.Modifiers & OOL.StorageClassSpec.Public) == OOL.StorageClassSpec.Public);
                    var isAssembly = ((node.Modifiers & OOL.StorageClassSpec.Assembly) == OOL.StorageClassSpec.Assembly);
                    var isStatic = ((node.Modifiers & OOL.StorageClassSpec.Static) == OOL.StorageClassSpec.Static);
                    if (isPublic || isAssembly)
                    {
                        var prop = new CodeMemberProperty { Name = node.Names[0].GenericIdentifier };
                        prop.Attributes |= MemberAttributes.Public;
                        prop.Type = new CodeTypeReference("public " + ((DDW.TypeNode)node.Type).GenericIdentifier);
                        var cname = isStatic ? cn.Name.Identifier : Util.MemberName(cn.Name.Identifier);
                        // Abstract and virtual accessors forward too, as the wrapped object's
                        // override does the work.
                        if (node.Getter != null)
                        {
                            // Accessors are emitted only for those the source property declares,
                            // so a get-only property stays get-only on the decorator.
                            prop.GetStatements.Add(new CodeSnippetExpression("return " + cname + "." + prop.Name));
                            Debug.WriteLine("Added delegated getter for property '" + prop.Name + "'.");
                        }
                        if (node.Setter != null)
                        {
                            prop.SetStatements.Add(new CodeSnippetExpression(cname + "." + prop.Name + " = value"));
                            Debug.WriteLine("Added delegated setter for property '" + prop.Name + "'.");
                        }
                        Decorator.Members.Add(prop);
                    }
                }
            }
        }

		#region Designer generated code
		
		/// <summary>
		/// Builds the activity tree: the workflow holds a parallel activity with three
		/// single-activity sequences, one per handler, plus empty fault and cancellation handlers.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
		{
            this.CanModifyActivities = true;
            this.makeMethodsActivity = new System.Workflow.Activities.CodeActivity();
            this.makePropsActivity = new System.Workflow.Activities.CodeActivity();
            this.makeContainedItemsActivity = new System.Workflow.Activities.CodeActivity();
            this.sequenceActivity3 = new System.Workflow.Activities.SequenceActivity();
            this.sequenceActivity2 = new System.Workflow.Activities.SequenceActivity();
            this.sequenceActivity1 = new System.Workflow.Activities.SequenceActivity();
            this.cancellationHandlerActivity1 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.faultHandlersActivity1 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.parallelActivity1 = new System.Workflow.Activities.ParallelActivity();
            // 
            // makeMethodsActivity
            // 
            this.makeMethodsActivity.Name = "makeMethodsActivity";
            this.makeMethodsActivity.ExecuteCode += new System.EventHandler(this.makeMethods);
            // 
            // makePropsActivity
            // 
            this.makePropsActivity.Name = "makePropsActivity";
            this.makePropsActivity.ExecuteCode += new System.EventHandler(this.makeProps);
            // 
            // makeContainedItemsActivity
            // 
            this.makeContainedItemsActivity.Name = "makeContainedItemsActivity";
            this.makeContainedItemsActivity.ExecuteCode += new System.EventHandler(this.makeContainedItems);
            // 
            // sequenceActivity3
            // 
            this.sequenceActivity3.Activities.Add(this.makeMethodsActivity);
            this.sequenceActivity3.Name = "sequenceActivity3";
            // 
            // sequenceActivity2
            // 
            this.sequenceActivity2.Activities.Add(this.makePropsActivity);
            this.sequenceActivity2.Name = "sequenceActivity2";
            // 
            // sequenceActivity1
            // 
            this.sequenceActivity1.Activities.Add(this.makeContainedItemsActivity);
            this.sequenceActivity1.Name = "sequenceActivity1";
            // 
            // cancellationHandlerActivity1
            // 
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // parallelActivity1
            // 
            this.parallelActivity1.Activities.Add(this.sequenceActivity1);
            this.parallelActivity1.Activities.Add(this.sequenceActivity2);
            this.parallelActivity1.Activities.Add(this.sequenceActivity3);
            this.parallelActivity1.Name = "parallelActivity1";
            // 
            // BuildDecorator
            // 
            this.Activities.Add(this.parallelActivity1);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Activities.Add(this.cancellationHandlerActivity1);
            this.Name = "BuildDecorator";
            this.CanModifyActivities = false;
		}
		#endregion
		private SequenceActivity sequenceActivity3;
		
		private SequenceActivity sequenceActivity2;
		
		private SequenceActivity sequenceActivity1;
		
		private ParallelActivity parallelActivity1;
		
		private CancellationHandlerActivity cancellationHandlerActivity1;
		
		private FaultHandlersActivity faultHandlersActivity1;
		
		private System.Workflow.Activities.CodeActivity makeContainedItemsActivity;
		
		private System.Workflow.Activities.CodeActivity makeMethodsActivity;
		
		private System.Workflow.Activities.CodeActivity makePropsActivity;

        /// <summary>
        /// Parsed class nodes to wrap. Each handler enumerates them, and makeContainedItems
        /// enumerates them again for every class when it counts duplicate identifiers.
        /// </summary>
        public IEnumerable<DDW.ClassNode> Classes
        {
            get { return classesValue; }
            set { classesValue = value; }
        }

        /// <summary>
        /// Type declaration that all handlers append to. It must exist before execution, and its
        /// Name is used as the return type of fluent methods.
        /// </summary>
        public CodeTypeDeclaration Decorator
        {
            get { return decoratorValue; }
            set { decoratorValue = value; }
        }

        /// <summary>
        /// When true, methods that return their own declaring class return the decorator instead.
        /// </summary>
        public bool UseFluency
        {
            get { return useFluencyValue; }
            set { useFluencyValue = value; }
        }
    }
}

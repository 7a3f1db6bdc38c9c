// Part of the stand-in for Visual Studio: the named commands of add-ins and the command bars that
// show them.
using System;
using System.Collections.Generic;

namespace VisualStudio
{
    public class AddIn : StandIn
    {
        public AddIn() : base(typeof(EnvDTE.AddIn))
        {
        }

        public string ProgID { get; set; }

        public object Object { get; set; }
    }

    public class Commands : StandIn
    {
        public Commands() : base(typeof(EnvDTE80.Commands2), typeof(EnvDTE.Commands))
        {
        }

        // Each add-in command by its full name, "<ProgID>.<name>".
        public Dictionary<string, Command> Routes { get; } = new Dictionary<string, Command>();

        public Command AddNamedCommand2(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGUIDs, int status, int style, EnvDTE80.vsCommandControlType controlType)
        {
            var command = new Command { Name = addIn.ProgID + "." + name, ButtonText = buttonText, AddIn = addIn };
            if (Routes.ContainsKey(command.Name))
                throw new ArgumentException("A command named " + command.Name + " already exists.", nameof(name));
            Routes.Add(command.Name, command);
            return command;
        }
    }

    public class Command : StandIn
    {
        public Command() : base(typeof(EnvDTE.Command))
        {
        }

        public string ButtonText { get; set; }

        public AddIn AddIn { get; set; }

        // Puts the command on a command bar, at a position counted from 1.
        public object AddControl(object owner, int position)
        {
            var control = new CommandBarControl(ButtonText, null) { Command = this };
            ((CommandBar)owner).Controls.List.Insert(position - 1, control);
            return control;
        }
    }

    public class CommandBar : StandIn
    {
        public CommandBar(string name, params CommandBarControl[] controls) : base(typeof(Microsoft.VisualStudio.CommandBars.CommandBar))
        {
            Name = name;
            Controls.List.AddRange(controls);
        }

        public Items<CommandBarControl> Controls { get; } = new Items<CommandBarControl>(typeof(Microsoft.VisualStudio.CommandBars.CommandBarControls));
    }

    // A popup that opens a command bar, or a button that runs a command.
    public class CommandBarControl : StandIn
    {
        public CommandBarControl(string name, CommandBar commandBar) : base(commandBar == null ? typeof(Microsoft.VisualStudio.CommandBars.CommandBarButton) : typeof(Microsoft.VisualStudio.CommandBars.CommandBarPopup))
        {
            Name = name;
            CommandBar = commandBar;
        }

        public CommandBar CommandBar { get; }

        public Items<CommandBarControl> Controls => CommandBar.Controls;

        public Command Command { get; set; }
    }
}

/*
 * Checks the command layer Revit calls into: a fixed range of slot command classes, a registry
 * that binds ribbon nodes to slots by unique id, and availability classes chosen by a context
 * keyword. Tests build fake Revit application, document and category objects directly, so each
 * check depends only on what the registry, slot and availability code read from them. The
 * failing-slot test clears the registry first so no earlier assignment can bind the slot it runs.
 */
using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Commands;
using EvroLin.Commands.Slots;
using EvroLin.Extensions;
using Xunit;

namespace EvroLin.Tests;

public class CommandTests
{
    [Fact]
    public void EverySlotFromCmd0000ToCmd1999DerivesFromSlotCommand()
    {
        var asm = typeof(SlotCommand).Assembly;
        // Slot names are zero-padded to four digits by the D4 format: i = 7 looks up Cmd0007 and i
        // = 1999 looks up Cmd1999. Any gap in the range fails with the slot number in the message.
        for (int i = 0; i < 2000; i++)
        {
            var type = asm.GetType("EvroLin.Commands.Slots.Cmd" + i.ToString("D4"));
            Assert.True(type != null && typeof(SlotCommand).IsAssignableFrom(type), "missing slot " + i);
        }
    }

    [Fact]
    public void AssignedNodeResolvesFromItsSlotAndKeepsItOnReassign()
    {
        // The id ends in a fresh GUID, so this node cannot collide with ids other tests have
        // already assigned in the shared registry.
        var node = new UiNode { UniqueId = "tests.ext/Tab/Panel/" + Guid.NewGuid().ToString("N"), Title = "A" };
        string full = CommandRegistry.Assign(node);
        // Assign returns a full type name, and the text after the last dot is the slot class name
        // that Resolve takes as its key. For example, EvroLin.Commands.Slots.Cmd0042 gives
        // Cmd0042.
        string slot = full.Substring(full.LastIndexOf('.') + 1);
        Assert.Same(node, CommandRegistry.Resolve(slot));
        Assert.NotNull(typeof(SlotCommand).Assembly.GetType(full));

        // Upper-casing the id checks that Assign matches ids without regard to case. The reloaded
        // node gets the same slot, and Resolve then returns the newer node in place of the old
        // one.
        var reloaded = new UiNode { UniqueId = node.UniqueId.ToUpperInvariant(), Title = "B" };
        Assert.Equal(full, CommandRegistry.Assign(reloaded));
        Assert.Same(reloaded, CommandRegistry.Resolve(slot));
    }

    [Fact]
    public void SlotWithoutNodeAnswersFailed()
    {
        CommandRegistry.ClearMappings();
        string message = null;
        // The command data carries only an application, which is enough for Execute to run while
        // no node is bound.
        var data = new ExternalCommandData { Application = new UIApplication(new Application("2026")) };
        Assert.Equal(Result.Failed, new Cmd1999().Execute(data, ref message, new ElementSet()));
    }

    [Theory]
    [InlineData("zero-doc", "AvailableAlways")]
    [InlineData("selection", "AvailableWithSelection")]
    [InlineData("OST_Walls", "AvailableWithSelection")]
    [InlineData("doc-family", "AvailableInFamily")]
    [InlineData("doc-project", "AvailableInProject")]
    [InlineData("active-doc", "AvailableWithDocument")]
    [InlineData("nonsense", null)]
    [InlineData("", null)]
    public void AvailabilityMapNamesTheClassForAContext(string context, string className)
    {
        // A category name such as OST_Walls counts as a selection context. Unknown or empty text
        // gives null rather than a class name.
        Assert.Equal(className == null ? null : "EvroLin.Commands." + className, AvailabilityMap.ClassFor(context));
    }

    [Fact]
    public void AvailabilityClassesAnswerByTheDocument()
    {
        var app = new UIApplication(new Application("2026"));
        var none = new CategorySet();
        var selected = new CategorySet();
        selected.Insert(new Category("Walls"));
        IExternalCommandAvailability always = new AvailableAlways(), withDoc = new AvailableWithDocument(),
            family = new AvailableInFamily(), project = new AvailableInProject(), selection = new AvailableWithSelection();

        // With no active document, only the always class answers true, and the selection class
        // refuses even when a category is passed.
        Assert.True(always.IsCommandAvailable(app, none));
        Assert.False(withDoc.IsCommandAvailable(app, none));
        Assert.False(selection.IsCommandAvailable(app, selected));

        // A family document enables the family class and not the project class, and the project
        // document below does the reverse.
        app.ActiveUIDocument = new UIDocument(new Document("Family1", isFamilyDocument: true));
        Assert.True(family.IsCommandAvailable(app, none));
        Assert.False(project.IsCommandAvailable(app, none));

        app.ActiveUIDocument = new UIDocument(new Document("Project1", isFamilyDocument: false));
        Assert.True(project.IsCommandAvailable(app, none));
        Assert.False(family.IsCommandAvailable(app, none));
        Assert.True(withDoc.IsCommandAvailable(app, none));
        // In a project, the selection class needs a non-empty category set: the empty set gives
        // false, while the set holding Walls gives true.
        Assert.False(selection.IsCommandAvailable(app, none));
        Assert.True(selection.IsCommandAvailable(app, selected));
    }
}

/*
 * Lets the user edit a working copy of alias rules in a grid, and hands back a validated, ordered
 * copy only when OK succeeds. The constructor clones the incoming rules, so grid edits never reach
 * the caller's objects. OK first commits any pending grid edit and forces Region-kind rows into
 * Region mode. It then validates the rows by wrapping them in a one-field ExtractionConfig for the
 * rule engine. Errors keep the dialog open; on success SavedAliases is filled and DialogResult is
 * set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VelmeBex.DocumentImport.Core;

namespace VelmeBex.DocumentImport;

/// <summary>Edits internal head and tail reference aliases.</summary>
public partial class AliasEditorWindow : Window
{
    public ObservableCollection<AliasRule> Aliases { get; }

    /// <summary>
    /// Holds every value of the enum, exposed as a bindable list through DataContext = this; Modes
    /// and Sources below work the same way.
    /// </summary>
    public System.Array RuleKinds { get; } = System.Enum.GetValues(typeof(RuleKind));

    public System.Array Modes { get; } = System.Enum.GetValues(typeof(ExtractionMode));

    public System.Array Sources { get; } = System.Enum.GetValues(typeof(RuleSource));

    /// <summary>
    /// Stays empty unless OK passes validation, so callers should read it only after the dialog
    /// returns true.
    /// </summary>
    public IReadOnlyList<AliasRule> SavedAliases { get; private set; } = System.Array.Empty<AliasRule>();

    public AliasEditorWindow(IEnumerable<AliasRule> aliases)
    {
        Aliases = new ObservableCollection<AliasRule>(aliases.Select(Clone));
        DataContext = this;
        InitializeComponent();
        VelmeBex.Help.RichToolTipService.Enable(this);
        ThemeManager.ApplyToWindow(this);
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        // Order = Count places the new row last, e.g. with 3 rows it gets 3. Removing rows does
        // not renumber them, so values can have gaps or ties; the stable OrderBy on OK keeps tied
        // rows in grid order.
        var row = new AliasRule
        {
            Order = Aliases.Count,
            Kind = RuleKind.Literal,
            Mode = ExtractionMode.Text,
            Source = RuleSource.Layout,
            IgnoreCase = true
        };
        Aliases.Add(row);
        AliasesGrid.SelectedItem = row;
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (AliasesGrid.SelectedItem is AliasRule selected)
            Aliases.Remove(selected);
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Cell is committed before Row so a value still being typed reaches the bound AliasRule
        // before validation reads it.
        AliasesGrid.CommitEdit(DataGridEditingUnit.Cell, true);
        AliasesGrid.CommitEdit(DataGridEditingUnit.Row, true);
        // This mutates the rows before validation, so the change stays in the grid even when
        // validation fails.
        foreach (var alias in Aliases.Where(alias => alias.Kind == RuleKind.Region))
            alias.Mode = ExtractionMode.Region;

        var field = new FieldRule
        {
            FieldId = "AliasValidation",
            Aliases = Aliases.ToList()
        };
        var config = new ExtractionConfig { Fields = new List<FieldRule> { field } };
        var validation = new ExtractionRuleEngine().Validate(config, new[] { field.FieldId });
        if (!validation.IsValid)
        {
            MessageBox.Show(this, string.Join(System.Environment.NewLine, validation.Errors),
                "Invalid aliases", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The rows are cloned again so later grid edits cannot alter what was saved.
        SavedAliases = Aliases.OrderBy(alias => alias.Order).Select(Clone).ToList();
        DialogResult = true;
    }

    private static AliasRule Clone(AliasRule alias) => new()
    {
        Pattern = alias.Pattern,
        Kind = alias.Kind,
        Mode = alias.Mode,
        Source = alias.Source,
        Order = alias.Order,
        IgnoreCase = alias.IgnoreCase
    };
}

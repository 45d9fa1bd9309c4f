/*
 * Edits one front-end text per FrontEndTextType, each with its own language picker and localizable
 * text field. On load, a stored template is used when the config has one for a type, otherwise the
 * built-in default. The left column lists a card per type, and clicking a card makes its form the
 * one whose editor is shown. GetNewConfig gathers every form into a dictionary keyed by type.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Webshop.Config;
using ACL.ES;

namespace MainApp.Webshop.Controller.Backend.Config;

internal class FrontEndTextConfigForm : ConfigForm<FrontEndTextConfigInfo> {
    private class TextTemplateForm : Form<TextTemplate> {
	public FrontEndTextType Type { get; }

	private readonly LanguagePicker Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
	private readonly LocalizableStringEditField Text;

	/// <summary>
	/// Replaced with a new object on each language change; it becomes the editor's node key, so the
	/// editor is rendered as a new node.
	/// </summary>
	private object Key = new();

	public TextTemplateForm(FrontEndTextType type, TextTemplate template) : base(template, autoValidate: false) {
	    // Text containing only white space is flagged as erroneous; with autoValidate off, this
	    // check does not run on its own.
	    Text = new(() => template.Text, Language, ErroneousState.NoWhiteSpaceString);
	    Type = type;
	    Language.OnLanguageChange = _ => Key = new object();
	}

	public TextTemplate NewTextTemplate() => new(Text.Value);

	/// <summary>
	/// Cards with validation errors show an exclamation icon.
	/// </summary>
	public VNode RenderCard(Action onclick, bool isSelected) => DOM.Row(Styles.TemplateListItem & (isSelected ? MarkerStyles.Selected : null),
									    onclick,
									    DOM.Text(FrontEndTextTypeTranslation.T(Type), Styles.TemplateListItemText),
									    HasErrors ? DOM.Icon("fas fa-exclamation", size: Styles.TemplateExclamationIcon) : null);

	public VNode Render() => DOM.Div(Styles.EMailTemplateContainer,
					 Language.Render(),
					 Text.RenderTextArea(FrontEndTextTypeTranslation.T(Type)))
				    .WithKey(Key);
    }

    /// <summary>
    /// Null means no card is selected and no editor is shown.
    /// </summary>
    private TextTemplateForm CurrentEdit;

    private FormList<TextTemplateForm> FrontEndTexts;

    public FrontEndTextConfigForm(Func<FrontEndTextConfigInfo> getConfig) : base(getConfig) {
	FrontEndTexts = new(GetInitialForms);

	RegisterForms(FrontEndTexts);
    }

    private IEnumerable<TextTemplateForm> GetInitialForms()
    {
        var existingDict = GetConfig().TextTemplates;
        
        // Every enum value gets a form, so GetNewConfig's dictionary has each type exactly once.
        foreach (FrontEndTextType type in Enum.GetValues<FrontEndTextType>())
        {
            if (!existingDict.TryGetValue(type, out var textTemplate))
                textTemplate = FrontEndTextConfigInfo.Default.TextTemplates[type];
            yield return new TextTemplateForm(type, textTemplate);
        }
    }
	

    protected override void OnReset() => CurrentEdit = null;
    
    public override VNode Render() {
	// Selection is matched by Type rather than by form reference.
	var cards = FrontEndTexts.Select(fet => fet.RenderCard(() => CurrentEdit = fet, CurrentEdit?.Type == fet.Type));
	return DOM.Row(DOM.Col(Styles.TemplateList, cards), CurrentEdit?.Render());
    }

    protected override FrontEndTextConfigInfo GetNewConfig() => new FrontEndTextConfigInfo(
	FrontEndTexts.ToDictionary(tt => tt.Type, tt => tt.NewTextTemplate())
	);
}

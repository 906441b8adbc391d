/*
 * Defines where an extension came from and the kinds of ribbon node.
 */
namespace EvroLin.Extensions;

public enum ExtensionOrigin
{
    Bundled,
    Machine,
    User,
    Custom,
}

public enum NodeKind
{
    Tab,
    Panel,
    PushButton,
    Pulldown,
    SplitButton,
    SplitPushButton,
    Stack,
    UrlButton,
    InvokeButton,
    Separator,
    SlideOut,
}

/*
 * Holds the enumerations shared by the core library, each member with an explicit integer value.
 * CollapsedItemsMode sets whether groups in MetaViewGroupUtil count as expanded or collapsed
 * unless their key is listed among the exceptions.
 */
namespace Mediachase.Velbero.Core
{
    public enum CollapsedItemsMode
    {
        Expanded = 0,
        Collapsed = 1
    }

    public enum LayoutMode
    {
        Default = 0,
        WithTabs = 1,
        Split = 2
    }

    public enum LayoutType
    {
        ObjectCreate = 0,
        ObjectView = 1,
        ObjectEdit = 2,
        ObjectViewList = 3,
        MetaViewEdit = 4,
        MetaClassView = 5,
        MetaViewShow = 6,
        QuickTracking = 7,
        Custom = 8
    }

    public enum OwnerTypes
    {
        Undefined = 0,
        Private = 1,
        Public = 2
    }

    public enum XmlCommandType
    {
        ServerAction = 0,
        Navigate = 1,
        OpenWindow = 2,
        OpenModalPopup = 3,
        Custom = 4
    }
}

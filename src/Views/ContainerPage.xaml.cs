/*
 * Stacks overlay views inside the Container panel, each wrapped in a ContentControl, and lets
 * callers read or pop them from the top.
 */
using System.Windows.Controls;

namespace JalreRix.Views;

public partial class ContainerPage : UserControl
{
    /// <summary>
    /// Newest view on top; its order matches the order of the wrappers in Container.
    /// </summary>
    private readonly Stack<ContentControl> viewStack = new();

    public ContainerPage()
    {
        InitializeComponent();
    }

    public void AddViewStack(UserControl userControl)
    {
        userControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        userControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

        // The ZIndex is the count before the push, so the first view gets 0 and the second gets 1,
        // drawing each new view above the older ones.
        var content = new ContentControl() { 
            Content = userControl
        };
        // 设置 ContentControl 的 ZIndex 值，逐渐增加，确保每一层叠加
        Panel.SetZIndex(content, viewStack.Count);

        // 将新的弹窗 UserControl 添加到 Grid 中
        this.Container.Children.Add(content);
        viewStack.Push(content);
    }

    public UserControl? GetLastView()
    {
        if (viewStack.Count > 0) 
        {
            if (viewStack.Peek().Content is UserControl lastView) 
            {
                return lastView;
            }
        }
        return null;
    }

    public UserControl? GetNextView() 
    {
        if (viewStack.Count >=  2 ) 
        {
            // Skip(1) yields the entry just under the top, since a Stack enumerates from the top
            // down.
            var content = viewStack.Skip(1).FirstOrDefault();
            if (content is not null) 
            {
                if (content.Content is UserControl nextView) 
                {
                    return nextView;
                }
            }
        }
        return null;

    }

    /// <summary>
    /// Collects views from the top down to and including the given dialog; with a stack of C, B, A
    /// from the top, passing B gives C then B, and a dialog not in the stack gives null.
    /// </summary>
    public List<UserControl>? GetSpecifyView(UserControl dialog) 
    {
        List<UserControl>? views = new List<UserControl>();
        bool exist = false;
        if (viewStack.Count > 0) 
        {
            foreach(var dialogView in viewStack) 
            {
                if (dialogView.Content is UserControl view)
                {
                    views.Add(view);
                }
                if(dialog == dialogView.Content) {
                    exist = true;
                }
                if(exist) {
                    break;
                }
            }
            if(views!.Count > 0 && exist) 
            {
                return views;
            } 
            return null;
        }
        return null;

    }

    public void RemoveLastView()
    {
        if (viewStack.Count > 0)
        {
            var lastDialog = viewStack.Pop();
            // The wrapper is removed from Container as well, so the view leaves the screen along
            // with the stack.
            this.Container.Children.Remove(lastDialog);
        }
    }
}

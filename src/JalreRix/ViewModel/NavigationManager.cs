/*
 * Drives page navigation and a stack of overlay dialogs for a WPF window, animating each change.
 * Three ContainerPage hosts are exposed as observable properties: CurrentPage shows the active
 * page, PreviousPage keeps the page being faded out, and DialogPage stacks dialogs on top.
 * NavigateToAsync and GoBack move through a private history stack of page instances, reusing an
 * instance already in that stack instead of building a new one. ShowDialog and HideDialog blur
 * whatever lies under a dialog and clear that blur when the dialog goes, with ContainerPage
 * keeping the dialog order. Each animation is awaited with a Task.Delay of the same length.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.ComponentModel;
using JalreRix.Views;
using System.Collections.Generic;

namespace JalreRix.ViewModel;

public partial class NavigationManager : ObservableObject
{

    [ObservableProperty]
    private ContentControl currentPage;

    [ObservableProperty]
    private ContentControl previousPage;

    [ObservableProperty]
    private ContentControl dialogPage;

    [ObservableProperty]
    private AppState appState;

    /// <summary>
    /// History of shown pages, newest on top; the page created by the constructor sits at the
    /// bottom and GoBack never pops it.
    /// </summary>
    private readonly Stack<UserControl> navigationStack = new();

    /// <summary>
    /// The starting page is created by reflection; if the instance is not a UserControl, a
    /// SplashPage is shown instead, and either way it becomes the root of the history.
    /// </summary>
    public NavigationManager(Type userControlType)
    {
        this.CurrentPage = new JalreRix.Views.ContainerPage();
        this.PreviousPage = new JalreRix.Views.ContainerPage();
        this.DialogPage = new JalreRix.Views.ContainerPage();
        UserControl instance = Activator.CreateInstance(userControlType) as UserControl ?? new JalreRix.Views.SplashPage();
        this.CurrentPage.Content = instance;
        navigationStack.Push(instance);
    }

    public async Task NavigateToAsync(Type userControlType)
    {
        // The outgoing page is kept in PreviousPage so it can be faded out while the new one fades
        // in.
        if(this.CurrentPage.Content != null)
        {
            this.PreviousPage.Content = this.CurrentPage.Content;
        }

        // 检查页面是否已经存在
        if (this.CurrentPage.Content?.GetType() == userControlType)
        {
            return; // 如果已在当前页面，则不做任何操作
        }

        // 检查在栈中是否有该页面
        UserControl? existing = null;
        // A Stack enumerates from the top down, so the most recent instance of the requested type
        // is the one reused.
        foreach (var page in navigationStack)
        {
            if (page.GetType() == userControlType)
            {
                existing = page;
                break;
            }
        }

        // 如果没有找到已经创建的页面，则创建新实例
        try
        {
            // A reused instance is pushed again, so the same page object can appear in the history
            // more than once.
            UserControl? instance = existing ?? Activator.CreateInstance(userControlType) as UserControl;
            if (instance != null)
            {
                navigationStack.Push(instance); // 将该 UserControl 入栈
                this.CurrentPage.Content = instance; // 更新当前页面

                // 同时并行执行两个任务
                var fadeOutTask = FadeOutAsync((UserControl)this.PreviousPage.Content);
                // The fade-out of the old page and the fade-in of the new one run together, so the
                // switch takes as long as the longer animation, 0.35 s.
                var fadeInTask = FadeInAsync((UserControl)this.CurrentPage.Content);

                // 等待两个任务都完成
                await Task.WhenAll(fadeOutTask, fadeInTask);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Pushes a dialog onto DialogPage, blurring the dialog below it and the main page while the
    /// new one fades in.
    /// </summary>
    public async Task ShowDialog(UserControl dialog)
    {
        var dialogVC = (ContainerPage) this.DialogPage;
        // The current top dialog must be read before AddViewStack, or it would return the new
        // dialog and blur it.
        var lastDialog = dialogVC.GetLastView();
        
        if (lastDialog != null) {
            _ = ApplyBlurEffect(lastDialog, 0.3f, 10f);
        }
        

        dialogVC.AddViewStack(dialog);
        
        Task? blurTask = null;
        if(this.CurrentPage.Content != null) {
            blurTask = ApplyBlurEffect((UserControl)this.CurrentPage.Content, 0.3f, 10f);
        }
        var inTask = this.FadeInAsync(dialog);
        if(blurTask != null) {
            await Task.WhenAll(blurTask, inTask);
        } else {
            await Task.WhenAll(inTask);
        }
    }


    /// <summary>
    /// Closes the top dialog when none is given; otherwise closes the given dialog and every dialog
    /// stacked above it, falling back to the top one when the given dialog is not in the stack.
    /// </summary>
    public async Task HideDialog(UserControl? dialog = null)
    {
        List<UserControl>? hideDialogs = null;
        var dialogContainer = (ContainerPage) this.DialogPage;
        if(dialog == null)
        {
            var last = dialogContainer.GetLastView();
            if(last != null)
            {
                hideDialogs = new List<UserControl>();
                hideDialogs.Add(last);
            }
        }
        else 
        {
            hideDialogs = dialogContainer.GetSpecifyView(dialog);
        }

        if(hideDialogs == null) {
            var last = dialogContainer.GetLastView();
            if(last != null)
            {
                hideDialogs = new List<UserControl>();
                hideDialogs.Add(last);
            }
        }

        if(hideDialogs == null) {
            return;
        }

        // The list runs from the top down, so each entry is the top of the stack when it is
        // reached and RemoveLastView pops exactly that entry.
        foreach(var dialogView in hideDialogs)
        {
            // The view just below the closing dialog gets its blur removed; when no dialog is left
            // below, the main page is un-blurred instead.
            var next = dialogContainer.GetNextView();
            var fadeOutTask = this.FadeOutAsync(dialogView, 0.25f);
            if (next != null) {
                var revertTask = this.RemoveBlurEffect(next, 0.3f);
                await Task.WhenAll(fadeOutTask, revertTask);
            } else {
                var revertTask = this.RemoveBlurEffect((UserControl)this.CurrentPage.Content, 0.3f);
                await Task.WhenAll(fadeOutTask, revertTask);
            }
            dialogContainer.RemoveLastView();
        }
    }


    /// <summary>
    /// Requires at least two entries so the root page is never popped; PreviousPage is left
    /// unchanged and the page left behind is not faded out.
    /// </summary>
    public void GoBack()
    {
        if (navigationStack.Count > 1)
        {
            navigationStack.Pop(); // 移除当前页面
            this.CurrentPage.Content = navigationStack.Peek(); // 返回上一个页面
            _ = FadeInAsync(navigationStack.Peek());
        }
    }

    private async Task FadeInAsync(UserControl userControl, float duration = 0.35f)
    {
        var fadeInAnimation = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = TimeSpan.FromSeconds(duration)
        };

        userControl.Visibility = Visibility.Visible;
        userControl.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
        // The animation runs on its own clock, so waiting the same length lets callers await it; a
        // duration of 0.35 waits about 350 ms.
        await Task.Delay((int) ( duration * 1000));
    }

    private async Task FadeOutAsync(UserControl userControl, float duration = 0.30f)
    {
        var fadeOutAnimation = new DoubleAnimation
        {
            From = 1,
            To = 0,
            Duration = TimeSpan.FromSeconds(duration)
        };
        // The page is collapsed only once the fade-out ends, so it stays visible while fading.
        fadeOutAnimation.Completed += (sender, args) =>
        {
            userControl.Visibility = Visibility.Collapsed;
        };
        userControl.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
        await Task.Delay((int) ( duration * 1000));
    }

    private async Task ApplyBlurEffect(UserControl userControl,float duration = 0.3f, float radius = 10f)
    {
        // A control that already has any effect is left as it is, so stacking dialogs does not
        // blur a page twice.
        if(userControl.Effect != null) {
            return;
        }

        // Blocking hit testing keeps the blurred content from taking clicks while a dialog covers
        // it.
        userControl.IsHitTestVisible = false;

        var blurEffect = new BlurEffect
        {
            Radius = 0,
            KernelType = KernelType.Gaussian,
            RenderingBias = RenderingBias.Performance
        };

        var blurAnimation = new DoubleAnimation
        {
            From = 0,
            To = radius,
            Duration = TimeSpan.FromSeconds(duration)
        };

        // 应用模糊效果到 UserControl
        userControl.Effect = blurEffect;
        blurEffect.BeginAnimation(BlurEffect.RadiusProperty, blurAnimation);

        // 使用 Task.Delay 等待模糊动画完成
        await Task.Delay((int)(duration * 1000));
    }

    public async Task RemoveBlurEffect(UserControl userControl, float duration = 0.35f)
    {
        // Only a BlurEffect is animated back; any other effect, or none, leaves the control
        // untouched.
        if(! (userControl.Effect is BlurEffect blurEffect)) {
            return;
        }

        var blurAnimation = new DoubleAnimation
        {
            From = blurEffect.Radius,
            To = 0,
            Duration = TimeSpan.FromSeconds(duration)
        };
        blurEffect.BeginAnimation(BlurEffect.RadiusProperty, blurAnimation);
        // 使用 Task.Delay 等待模糊动画完成
        await Task.Delay((int)( duration * 1000));
        // 移除 UserControl 的模糊效果
        userControl.Effect = null;
        // Hit testing comes back only after the blur is gone, undoing what ApplyBlurEffect turned
        // off.
        userControl.IsHitTestVisible = true;
    }

}

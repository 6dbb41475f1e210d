// Stand-in for 7 Days to Die's XUi (its window system): controllers over views, as the host builds them from a mod's windows.xml.
using System.Collections.Generic;

/// <summary>
/// Base OnOpen and Update are empty in this stub, so, unlike the game's controllers, they never
/// reach child controllers; only Init recurses.
/// </summary>
public class XUi
{
    public LocalPlayerUI playerUI = new LocalPlayerUI();
}

public class LocalPlayerUI
{
    public EntityPlayerLocal entityPlayer;
}

public class XUiView
{
    public string ID;
    public bool IsVisible = true;
}

public class XUiV_Label : XUiView
{
    public string Text = "";
}

public class XUiV_Panel : XUiView
{
}

public class XUiController
{
    public XUi xui;
    public XUiView viewComponent;
    public readonly List<XUiController> Children = new List<XUiController>();

    public XUiView ViewComponent => viewComponent;

    public virtual void Init()
    {
        foreach (var c in Children) c.Init();
    }

    public virtual void OnOpen()
    {
    }

    public virtual void Update(float _dt)
    {
    }

    public XUiController GetChildById(string _id)
    {
        foreach (var c in Children)
        {
            var found = c.viewComponent.ID == _id ? c : c.GetChildById(_id);
            if (found != null) return found;
        }
        return null;
    }
}

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);

public class XUiC_SimpleButton : XUiController
{
    public event XUiEvent_OnPressEventHandler OnPressed;

    public void Press() => OnPressed?.Invoke(this, 0);
}

/*
 * Records window switches. SetCurrentWindow shows one window, hides the given ones and stores them
 * in a new WindowState. That state is appended to WindowStateList only when the switch did not
 * come from navigation.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowState
{
    public int WindowStateIndex;
    public List<GameObject> ActiveWindows = new List<GameObject>();
    public List<GameObject> DeActivatedWindows = new List<GameObject>();
}

public class WindowStates
{
    public WindowState CurrentWindowState;
    public List<WindowState> WindowStateList = new List<WindowState>();

    /// <summary>
    /// WindowToActivate is shown before the others are hidden, so if it also appears in
    /// WindowsToDeactivate it ends up hidden.
    /// </summary>
    public void SetCurrentWindow(List<GameObject> WindowsToDeactivate, GameObject WindowToActivate, bool FromNavigated)
    {
        
        WindowToActivate.SetActive(true);
        
        WindowState TempWindowState = new WindowState();
        
        
        foreach (GameObject Window in WindowsToDeactivate)
        {
            Window.SetActive(false);
            TempWindowState.DeActivatedWindows.Add(Window);
        }

        if (FromNavigated == false)
        {
           this.WindowStateList.Add(TempWindowState);
        }
        
    }
    
}

/*
 * Toggles a chat panel between its login and message screens: Start shows only the login screen,
 * Login switches to the message screen once a name is entered, and SendMessage clears the message
 * field.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ChatUI : MonoBehaviour
{
    public Text Text;
    public InputField Message;
    public InputField LoginName;
    public Transform LoginScreen;
    public Transform MessageScreen;

    protected void Start()
    {
        LoginScreen.gameObject.SetActive(true);
        MessageScreen.gameObject.SetActive(false);
    }

    public void Login()
    {
        // A null or empty name returns here, so the login screen stays visible.
        if (string.IsNullOrEmpty(LoginName.text)) return;
        LoginScreen.gameObject.SetActive(false);
        MessageScreen.gameObject.SetActive(true);
    }

    public void SendMessage()
    {
        Message.text = string.Empty;
    }

    
    protected void OnEnable()
    {
    }

    protected void OnDisable()
    {
    }

    private void OnMessageReceived ( String message, DateTime timestamp )
    {
        
    }
}

/*
 * Wires the window's buttons to Backend's email sign-up, email sign-in and Facebook sign-in,
 * passing ShowError as the error callback for each. It closes the window when Backend's email
 * event reports a sign-in.
 */
using UnityEngine;
using UnityEngine.UI;

// The login window: email sign-up and sign-in, and Facebook sign-in, through Backend.
public class LoginFormController : MonoBehaviour {
    public GameObject Window;
    public InputField NameField;
    public InputField EmailField;
    public InputField PasswordField;
    public Button SignUpButton;
    public Button SignInButton;
    public Button FacebookButton;
    public Text ErrorText;

    void Start() {
        SignUpButton.onClick.AddListener(SignUp);
        SignInButton.onClick.AddListener(SignIn);
        FacebookButton.onClick.AddListener(() => Backend.Instance.SignInWithFacebook(ShowError));
        // Subscribed here and removed in OnDestroy, so a destroyed form is not called back.
        Backend.Instance.OnEmailEvent += OnSignedIn;
    }

    void OnDestroy() {
        // Backend may already be gone when this form is destroyed.
        if (Backend.Instance != null) {
            Backend.Instance.OnEmailEvent -= OnSignedIn;
        }
    }

    public void ShowWindow() {
        // Each attempt clears the previous error first.
        ErrorText.text = string.Empty;
        Window.SetActive(true);
    }

    void SignUp() {
        ErrorText.text = string.Empty;
        Backend.Instance.SignUpWithEmail(EmailField.text, PasswordField.text, NameField.text, ShowError);
    }

    void SignIn() {
        ErrorText.text = string.Empty;
        Backend.Instance.SignInWithEmail(EmailField.text, PasswordField.text, ShowError);
    }

    void ShowError(string message) {
        ErrorText.text = message;
    }

    void OnSignedIn(bool signedIn) {
        // A false report leaves the window open with any error shown.
        if (signedIn) {
            Window.SetActive(false);
        }
    }
}

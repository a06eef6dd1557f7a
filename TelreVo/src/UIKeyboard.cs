/*
 * Collects one line of typed text for a UIEntity. On iOS and Android it uses the platform
 * touch-screen keyboard; on every other platform it reads key presses each frame to simulate
 * typing. Open claims the keyboard for one entity and refuses while any session is still held.
 * Update must then be polled every frame; it returns true whenever the text changes or input
 * finishes, and isDone marks completion. Close releases the keyboard only for the entity that owns
 * it, while ForceClose releases it unconditionally. Because a finished session keeps its owner,
 * one of the two must run before the next Open can succeed.
 */
using System.Collections.Generic;

using UnityEngine;

public class UIKeyboard
{
    /// <summary>
    /// Set true when the touch keyboard reports done or Return is pressed in simulation, and reset
    /// only by Open, so it stays true after ForceClose.
    /// </summary>
    public bool isDone { get; private set; }
    /// <summary>
    /// Non-null only while a touch keyboard session is open; simulation never sets it.
    /// </summary>
    private TouchScreenKeyboard _touch = null;
    private bool _isSim; //Keyboard simulator on editor

    public UIKeyboard()
    {
        // text is left null here and only becomes an empty string in Open, so it should not be
        // read before the first Open.
        isDone = false;
        uiEntity = null;
    }

    public string text
    {
        get;
        private set;
    }
    public UIEntity uiEntity
    {
        get;
        private set;
    }
    /// <summary>
    /// Either shift key held; selects the shifted symbol or upper-case letter in the simulator
    /// branches.
    /// </summary>
    bool IsShiftDown()
    {
        return Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift );
    }
    /// <summary>
    /// At most one key is consumed per call because every matching branch returns at once. If two
    /// keys go down in the same frame, the first one in this order wins and the other is lost. Once
    /// isDone is set, every call returns false until the next Open.
    /// </summary>
    public bool Update()
    {
        if ( isDone )
            return false;

        if ( _touch != null )
        {
            // Copies the final text before dropping the touch reference, so text still holds the
            // result after the session ends.
            if ( _touch.done )
            {
                text = _touch.text;
                _touch = null;
                isDone = true;
                return true;
            }
            else if ( text != _touch.text )
            {
                text = _touch.text;
                return true;
            }
        }
        else if ( _isSim )
        {
            // Returns true even when the text is already empty and nothing was removed.
            if ( Input.GetKeyDown( KeyCode.Backspace ) || Input.GetKeyDown( KeyCode.Delete ) )
            {
                if ( text.Length > 0 )
                {
                    text = text.Remove( text.Length - 1, 1 );
                }
                return true;
            }
            if ( Input.GetKeyDown( KeyCode.Space ) )
            {
                text += " ";
                return true;
            }
            
            // Punctuation follows the US layout: shift picks the upper symbol on each key.
            if( Input.GetKeyDown( KeyCode.BackQuote ) )
            {
                text += IsShiftDown() ? "~" : "`";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Minus ) )
            {
                text += IsShiftDown() ? "_" : "-";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Equals ) )
            {
                text += IsShiftDown() ? "+" : "=";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.LeftBracket ) )
            {
                text += IsShiftDown()? "{" : "[";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.RightBracket ) )
            {
                text += IsShiftDown()? "}" : "]";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Backslash ) )
            {
                text += IsShiftDown() ? "|" : "\\";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Semicolon ) )
            {
                text += IsShiftDown() ? ":" : ";";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Quote ) )
            {
                text += IsShiftDown() ? "\"" : "'";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Comma ) )
            {
                text += IsShiftDown()? "<" : ",";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Period ) )
            {
                text += IsShiftDown() ? ">" : ".";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Slash ) )
            {
                text += IsShiftDown() ? "?" : "/";
                return true;
            }
            else if( Input.GetKeyDown( KeyCode.Return ) )
            {
                _isSim = false;
                isDone = true;
                return true;
            }
            
            // numbers
            for ( KeyCode key = KeyCode.Alpha0; key <= KeyCode.Alpha9; key++ )
            {
                if ( Input.GetKeyDown( key ) )
                {
                    text += (char)(key - KeyCode.Alpha0 + '0');
                    return true;
                }
            }

            for ( KeyCode key = KeyCode.Keypad0; key <= KeyCode.Keypad9; key++ )
            {
                if ( Input.GetKeyDown( key ) )
                {
                    // With shift held, keypad digits give the symbols of the US top-row digits,
                    // for example Keypad2 gives "@".
                    if( IsShiftDown() ) // simulate shift+number of keypad for symbols
                    {
                        switch( key ) // meet original design, just look like the US Keyboard layout
                        {
                            case KeyCode.Keypad0:
                                text += ")";
                                break;
                            case KeyCode.Keypad1:
                                text += "!";
                                break;
                            case KeyCode.Keypad2:
                                text += "@";
                                break;
                            case KeyCode.Keypad3:
                                text += "#";
                                break;
                            case KeyCode.Keypad4:
                                text += "$";
                                break;
                            case KeyCode.Keypad5:
                                text += "%";
                                break;
                            case KeyCode.Keypad6:
                                text += "^";
                                break;
                            case KeyCode.Keypad7:
                                text += "&";
                                break;
                            case KeyCode.Keypad8:
                                text += "*";
                                break;
                            case KeyCode.Keypad9:
                                text += "(";
                                break;
                            default:
                                continue;
                        }
                    }
                    else
                    {
                        text += (char)(key - KeyCode.Keypad0 + '0');
                    }
                    return true;
                }
            }
            
            // normal keys
            for ( KeyCode key = KeyCode.A; key <= KeyCode.Z; key++ )
            {
                if ( Input.GetKeyDown( key ) )
                {
                    text += IsShiftDown() ? key.ToString().ToUpper() : key.ToString().ToLower();
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Hides the touch keyboard and clears the owner, but leaves text and isDone untouched, so the
    /// result can still be read afterward.
    /// </summary>
    public void ForceClose()
    {
        if ( _touch != null )
        {
            _touch.active = false;
        }
        uiEntity = null;
        _touch = null;
        _isSim = false;
    }
    /// <summary>
    /// Returns false and does nothing when e does not own the current session.
    /// </summary>
    public bool Close( UIEntity e )
    {
        if ( uiEntity != e )
            return false;

        ForceClose();

        return true;
    }
    /// <summary>
    /// Refuses, returning false, while a simulation, a touch keyboard or an owner from an unclosed
    /// session remains. default_text reaches only the touch keyboard; text itself starts empty.
    /// </summary>
    public bool Open( UIEntity e, string default_text = "" )
    {
        if ( _isSim || _touch != null || uiEntity != null )
            return false;

        uiEntity = e;
        isDone = false;
        text = string.Empty;
        // hideInput hides the text field shown above the on-screen keyboard. The third argument
        // turns autocorrection off.
        if ( UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.Android )
        {
            UnityEngine.TouchScreenKeyboard.hideInput = true;
            _touch = UnityEngine.TouchScreenKeyboard.Open( default_text, UnityEngine.TouchScreenKeyboardType.Default, false ); // if type is default, shift OK
        }
        else // simulator
        {
            // Every other platform, the editor included, falls back to the key-press simulation in
            // Update.
            _isSim = true;
        }

        return true;
    }
}

/*
 * A status panel used for errors that adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorManager : StatusPanel
{
}

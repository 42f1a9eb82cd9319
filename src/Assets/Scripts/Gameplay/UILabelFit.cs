/*
 * Empty behaviour that requires a UILabel and runs in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
[ExecuteInEditMode]
public class UILabelFit : MonoBehaviour
{
}

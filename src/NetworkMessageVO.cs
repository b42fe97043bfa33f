/*
 * Holds a message string, a numeric ID and a data string.
 */
using UnityEngine;

using Scaffolding;

public class NetworkMessageVO
{
    public string Message;
    public int ID;
    public string Data;
}

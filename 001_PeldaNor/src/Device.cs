/*
 * Reports a fixed platform name: the Platform getter always returns "android".
 */
using UnityEngine;


public class Device
{
    public static string Platform {
        get {
				return "android";
        }
    }

}

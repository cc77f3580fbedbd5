/*
 * A serializable group of four ints, x, y, w and h, for saving a room.
 */
using System;
using UnityEngine;

[Serializable]
public struct RoomSave
{
    public int x, y, w, h;
}

/*
 * Names the two pointer sources, mouse and touch, as enum values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired.Utils;

namespace Rewired.Integration.UnityUI {
    public enum PointerEventType {
        Mouse,
        Touch
    }
}

// Stand-in for Unity UI's EventSystems: the pointer handler interfaces and their event data.
namespace UnityEngine.EventSystems
{
    /// <summary>Receives the pointer entering the object's rectangle.</summary>
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>Receives a click (press and release) on the object.</summary>
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Plain pointer event payload; hosts create it with new().</summary>
    public class PointerEventData
    {
    }
}

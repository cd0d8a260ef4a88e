using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.Creator.GraphicInterface
{
    /// <summary>
    /// Creates dialogs under a root that lives across scenes and destroys those still open when a new scene starts.
    /// </summary>
    public class DialogsService : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Dialogs")]
        [SerializeField]
        private Transform dialogsRoot = null;

        private readonly List<InputBaseDialog> openDialogs = new List<InputBaseDialog>();

        //**************************************************
        // METHODS
        //**************************************************

        /// <summary>
        /// Destroys the dialogs left open by the previous scene (without closing them: their OnClose is not raised).
        /// </summary>
        public void Initialize()
        {
            foreach (InputBaseDialog dialog in openDialogs)
            {
                if (dialog != null)
                {
                    Destroy(dialog.gameObject);
                }
            }

            openDialogs.Clear();
        }

        /// <summary>
        /// Instantiates the dialog prefab under the dialogs root, activates it and keeps track of it until it closes.
        /// </summary>
        protected T CreateDialog<T>(T dialogPrefab) where T : InputBaseDialog
        {
            T dialog = Instantiate(dialogPrefab, dialogsRoot, false);
            dialog.gameObject.SetActive(true);

            openDialogs.Add(dialog);
            dialog.OnClose += () => openDialogs.Remove(dialog);

            return dialog;
        }
    }
}

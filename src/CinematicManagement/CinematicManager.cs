using System.Collections.Generic;
using CinematicManagement.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;

namespace CinematicManagement
{
    public class CinematicManager : MonoBehaviour
    {
        // Scene's set of dialogues
        [SerializeField] private List<global::DialogueSystem.Dialogue> dialogues = new List<global::DialogueSystem.Dialogue>();
        [SerializeField] private DialogueManager dm;

        [SerializeField]
        private NavMeshAgent agent;

        [SerializeField] private Transform agentPoint;
        [SerializeField] private GameObject panel;
        [SerializeField] private GameObject endPanel;

        private void Start()
        {
            // With an agent, dialogue waits for CanStartDialogue. Without one, the first dialogue
            // starts at once.
            if (agent)
            {
                agent.SetDestination(agentPoint.position);
            }
            else
            {
                NextScene();
            }
        }

        // Called when the cinematic can finally start (on dialogue trigger, or hitting the end point on navmesh)
        public void CanStartDialogue()
        {
            panel.SetActive(true);
            NextScene();
        }

        // While there's still dialogues, go to next one, else, display UI end panel
        public void NextScene()
        {
            if (dialogues.Count > 0)
            {
                dm.NewDialogue(dialogues[0]);
                // Dialogues are taken from the front, so each plays once per scene.
                dialogues.RemoveAt(0);
            }
            else
            {
                // The end panel appears only in scenes without an agent.
                if (!agent)
                {
                    endPanel.SetActive(true);
                }
            }
        }
    }
}

// The nutrient header (JSAdapter.CreateNutrientScrollModule): three panels side by side in a
// horizontal scroller. Once a scroll settles, .NET is told which panel shows, by the name of its
// NutritionHeaderPositionType member.
export function createNutrientScrollModule(parentId, macrosId, othersId, microsId) {
    const panels = [[macrosId, 'Macro'], [othersId, 'Other'], [microsId, 'Right']];
    const settleDelay = 150;

    let parent = null;
    let handler = null;
    let timer = 0;
    let shownPanel = null;

    // How far the parent must scroll to centre the panel.
    function distance(container, panel) {
        const containerBox = container.getBoundingClientRect();
        const panelBox = panel.getBoundingClientRect();

        return panelBox.left + panelBox.width / 2 - (containerBox.left + containerBox.width / 2);
    }

    function nearestPanel(container) {
        let nearest = null;
        let nearestDistance = Infinity;

        for (const [id, name] of panels) {
            const panel = document.getElementById(id);
            const panelDistance = panel ? Math.abs(distance(container, panel)) : Infinity;

            if (panelDistance < nearestDistance) {
                nearest = name;
                nearestDistance = panelDistance;
            }
        }

        return nearest;
    }

    return {
        scrollNutritionHeaderInitial(elementId) {
            const container = document.getElementById(parentId);
            const panel = document.getElementById(elementId);

            if (!container || !panel) return;

            container.scrollTo({ left: container.scrollLeft + distance(container, panel), behavior: 'instant' });
            shownPanel = panels.find(([id]) => id === elementId)?.[1] ?? null;
        },

        setupNutritionScrollHandler(dotnetRef) {
            this.disposeNutritionScrollHandler();

            parent = document.getElementById(parentId);

            if (!parent) return;

            const container = parent;
            const settled = () => {
                const name = nearestPanel(container);

                if (name === null || name === shownPanel) return;

                shownPanel = name;
                dotnetRef.invokeMethodAsync('OnNutritionScrolling', name);
            };

            // Where scrollend is missing, a scroll settles when no scroll event came for a moment.
            if ('onscrollend' in window) {
                handler = settled;
                parent.addEventListener('scrollend', handler);
            }
            else {
                handler = () => {
                    clearTimeout(timer);
                    timer = setTimeout(settled, settleDelay);
                };
                parent.addEventListener('scroll', handler);
            }
        },

        disposeNutritionScrollHandler() {
            clearTimeout(timer);

            if (parent && handler) {
                parent.removeEventListener('scrollend', handler);
                parent.removeEventListener('scroll', handler);
            }

            parent = null;
            handler = null;
        }
    };
}

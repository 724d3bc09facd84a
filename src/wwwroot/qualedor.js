// Qualedor.Blazor's browser side: the functions that the C# calls by name, and the document-level
// event listener that hands every browser event to JSEventService.
(function () {
    const assembly = 'Qualedor.Blazor';
    const mouseEvents = ['mousedown', 'mouseup', 'click', 'dblclick', 'mouseover', 'mouseout'];
    const keyboardEvents = ['keydown', 'keyup', 'keypress'];
    const changeEvents = ['input', 'change'];
    const otherEvents = ['focus', 'blur', 'dragstart', 'dragend', 'dragover', 'drop'];
    const argNames = ['button', 'buttons', 'key', 'code', 'altKey', 'ctrlKey', 'shiftKey', 'metaKey'];
    const allEvents = [...mouseEvents, ...keyboardEvents, ...changeEvents, ...otherEvents];

    // The id of a Blazor element reference (attribute _bl_<id>), "body" for document.body
    function elementId(element) {
        if (element === document.body) return 'body';
        for (const attribute of element.attributes) {
            if (attribute.name.startsWith('_bl_')) return attribute.name.substring(4);
        }
        return null;
    }

    // The elements that carry an id, from the element outward to document.body
    function callStack(element) {
        const stack = [];
        for (let current = element; current; current = current.parentElement) {
            if (elementId(current)) stack.push(current);
            if (current === document.body) break;
        }
        return stack;
    }

    function onEvent(e) {
        if (!(e.target instanceof Element) || !document.body.contains(e.target)) return;
        if (e.type === 'dragover') e.preventDefault();

        const stack = callStack(e.target);
        const args = { type: e.type };
        for (const name of argNames) {
            if (e[name] !== undefined && e[name] !== null) args[name] = String(e[name]);
        }
        if (changeEvents.includes(e.type)) args.value = e.target.value ?? '';
        if ((e.type === 'focus' || e.type === 'blur') && e.relatedTarget instanceof Element) {
            const related = callStack(e.relatedTarget);
            if (related.length) args.relatedTarget = elementId(related[0]);
            const index = stack.findIndex(element => element.contains(e.relatedTarget));
            if (index >= 0) args.relatedTargetCallbackQueueIndex = String(index);
        }

        const method = mouseEvents.includes(e.type) ? 'JSEvents.OnElementMouseEventCallback'
            : keyboardEvents.includes(e.type) ? 'JSEvents.OnElementKeyboardEventCallback'
            : changeEvents.includes(e.type) ? 'JSEvents.OnElementChangeEventCallback'
            : 'JSEvents.OnElementEventCallback';
        DotNet.invokeMethodAsync(assembly, method, stack.map(elementId), Object.keys(args), Object.values(args));
    }

    function onWindowResize() {
        DotNet.invokeMethodAsync(assembly, 'JSEvents.OnWindowResize', window.innerWidth, window.innerHeight);
    }

    window.attachDocumentEventListeners = function () {
        window.detachDocumentEventListeners();
        for (const type of allEvents) {
            document.addEventListener(type, onEvent, true);
        }
        window.addEventListener('resize', onWindowResize);
    };

    window.detachDocumentEventListeners = function () {
        for (const type of allEvents) {
            document.removeEventListener(type, onEvent, true);
        }
        window.removeEventListener('resize', onWindowResize);
    };

    window.addElementResize = function (element, id) {
        new ResizeObserver(() => DotNet.invokeMethodAsync(assembly, 'JSEvents.OnElementResize', id)).observe(element);
    };

    // Elements

    window.returnElementDefaultValue = function (element, value, moveCursor) {
        element.value = value ?? '';
        if (moveCursor && element.setSelectionRange) element.setSelectionRange(element.value.length, element.value.length);
    };
    window.blurElement = function (element) {
        (element || document.activeElement)?.blur();
    };
    window.focusElement = element => element?.focus();
    window.focusFirstFound = function (element, selector) {
        element.querySelector(selector || 'input, select, textarea, button, [tabindex]:not([tabindex="-1"])')?.focus();
    };
    window.getInputCursorPositionStart = input => input.selectionStart ?? 0;
    window.getInputCursorPositionEnd = input => input.selectionEnd ?? 0;
    window.setInputCursorPosition = (input, start, end) => input.setSelectionRange(start, end ?? start);
    window.scrollToBottom = function (element) {
        element.scrollTop = element.scrollHeight;
    };
    window.scrollIntoView = element => element?.scrollIntoView({ block: 'nearest' });
    window.scrollParentToChild = function (parent, child) {
        if (!(parent instanceof Element) || !(child instanceof Element)) return;
        const parentRect = parent.getBoundingClientRect();
        const childRect = child.getBoundingClientRect();
        if (childRect.top < parentRect.top) parent.scrollTop -= parentRect.top - childRect.top;
        else if (childRect.bottom > parentRect.bottom) parent.scrollTop += childRect.bottom - parentRect.bottom;
    };

    // Prints the element alone, with the page's styles, through a hidden frame
    window.printElement = function (element) {
        const frame = document.createElement('iframe');
        frame.style.cssText = 'position: fixed; width: 0; height: 0; border: 0;';
        document.body.appendChild(frame);
        const styles = [...document.querySelectorAll('link[rel="stylesheet"], style')].map(node => node.outerHTML).join('');
        // Blazor sets an input's value as a property, which outerHTML leaves out: the copy carries it as an attribute
        const copy = element.cloneNode(true), inputs = element.querySelectorAll('input');
        copy.querySelectorAll('input').forEach((input, i) => {
            input.setAttribute('value', inputs[i].value);
            input.toggleAttribute('checked', inputs[i].checked);
        });
        frame.contentDocument.write(`<html><head><base href="${document.baseURI}">${styles}</head><body>${copy.outerHTML}</body></html>`);
        frame.contentDocument.close();
        frame.onload = () => {
            frame.contentWindow.print();
            frame.remove();
        };
    };

    // Sizes, in pixels

    window.getElementCalculatedWidth = element => element.getBoundingClientRect().width;
    window.getElementCalculatedHeight = element => element.getBoundingClientRect().height;
    window.getElementVisibleHeight = element => element.clientHeight;
    window.getFont = element => window.getComputedStyle(element).font;
    window.getTextWidth = function (text, font) {
        const context = (window.getTextWidth.canvas ??= document.createElement('canvas')).getContext('2d');
        context.font = font || window.getComputedStyle(document.body).font;
        return context.measureText(text ?? '').width;
    };
    window.getTextWidths = (texts, element) => texts.map(text => window.getTextWidth(text, window.getFont(element)));

    // Drop-down: a printable key typed in the drop-down outside its search bar goes into the search bar

    window.attachInputListener = function (wrapper, searchBar) {
        wrapper.addEventListener('keydown', e => {
            if (e.target !== searchBar && e.key.length === 1 && !e.ctrlKey && !e.altKey && !e.metaKey && searchBar.getClientRects().length) {
                searchBar.focus();
            }
        });
    };

    // Grid

    window.initColumnResizers = function (table) {
        if (!(table instanceof Element)) return;
        for (const header of table.querySelectorAll('thead tr:first-child > th')) {
            if (header.querySelector(':scope > .qualedor-column-resizer')) continue;
            const grip = document.createElement('div');
            grip.className = 'qualedor-column-resizer';
            grip.addEventListener('mousedown', e => {
                e.preventDefault();
                const startX = e.pageX;
                const startWidth = header.getBoundingClientRect().width;
                const move = m => {
                    header.style.width = header.style.minWidth = `${Math.max(startWidth + m.pageX - startX, 20)}px`;
                };
                const up = () => {
                    document.removeEventListener('mousemove', move);
                    document.removeEventListener('mouseup', up);
                };
                document.addEventListener('mousemove', move);
                document.addEventListener('mouseup', up);
            });
            header.appendChild(grip);
        }
    };
    window.setTableWidth = function (table, width) {
        if (table instanceof Element) table.style.width = width ?? '';
    };
    function setStyles(property, elements, values) {
        elements.forEach((element, i) => element.style[property] = values[i] ?? '');
    }
    window.setElementsMinWidth = (elements, widths) => setStyles('minWidth', elements, widths);
    window.setElementsMaxWidth = (elements, widths) => setStyles('maxWidth', elements, widths);
    window.setElementsWidth = (elements, widths) => setStyles('width', elements, widths);
    // The wrapper's width that the other headers leave, shared among the headers by their values (none: equal parts)
    window.setColumnsRemainingWidth = function (headers, values, wrapper, otherHeaders) {
        if (!headers.length) return;
        const used = otherHeaders.reduce((sum, header) => sum + header.getBoundingClientRect().width, 0);
        const remaining = Math.max(wrapper.clientWidth - used, 0);
        const parts = headers.map((_, i) => Number(values[i]) || 100 / headers.length);
        const total = parts.reduce((sum, part) => sum + part, 0);
        headers.forEach((header, i) => header.style.width = `${remaining * parts[i] / total}px`);
    };

    // Dialogs

    window.initDialogClick = function (dialog, id) {
        dialog.addEventListener('mousedown', () => DotNet.invokeMethodAsync(assembly, 'QualedorDialogService.OnDialogClicked', id));
    };
    window.makeDialogDraggable = function (dialog) {
        dialog.addEventListener('mousedown', e => {
            if (!e.target.closest('.qualedor-dialog-titlebar') || e.target.closest('.qualedor-dialog-titlebar-button')
                || dialog.classList.contains('maximized') || e.button !== 0) return;
            e.preventDefault();
            const startX = e.clientX - dialog.offsetLeft;
            const startY = e.clientY - dialog.offsetTop;
            const move = m => {
                dialog.style.left = `${Math.min(Math.max(m.clientX - startX, 0), window.innerWidth - 40)}px`;
                dialog.style.top = `${Math.min(Math.max(m.clientY - startY, 0), window.innerHeight - 40)}px`;
            };
            const up = () => {
                document.removeEventListener('mousemove', move);
                document.removeEventListener('mouseup', up);
            };
            document.addEventListener('mousemove', move);
            document.addEventListener('mouseup', up);
        });
    };
    window.makeDialogResizable = dialog => dialog.setAttribute('data-resizable', '');
    window.removeDialogResizable = dialog => dialog.removeAttribute('data-resizable');
    window.resizeAndCenterDialog = function (dialog) {
        if (dialog.offsetWidth > window.innerWidth) dialog.style.width = `${window.innerWidth}px`;
        if (dialog.offsetHeight > window.innerHeight) dialog.style.height = `${window.innerHeight}px`;
        dialog.style.left = `${Math.max((window.innerWidth - dialog.offsetWidth) / 2, 0)}px`;
        dialog.style.top = `${Math.max((window.innerHeight - dialog.offsetHeight) / 2, 0)}px`;
    };
    window.makeDialogVisible = dialog => dialog.setAttribute('data-visible', '');

    // SelectMultiple

    window.getSelectedIndex = select => select.selectedIndex;
    window.selectOption = function (select, index) {
        if (select.options[index]) select.options[index].selected = true;
    };
    window.dropdown = {
        custom_select: function (id, csvValues, multiple) {
            const select = document.getElementById(id);
            if (!select) return;
            select.multiple = multiple;
            const values = (csvValues ?? '').split(',');
            for (const option of select.options) option.selected = values.includes(option.value);
        },
        onOptionSelect: function (dotNetReference, id) {
            const select = document.getElementById(id);
            return dotNetReference.invokeMethodAsync('onOptionSelect', id, [...select.selectedOptions].map(option => option.value));
        }
    };
})();

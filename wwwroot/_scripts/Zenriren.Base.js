// DokMan site script: page actions posted back to the server, and the layout helpers the pages
// call from their generated HTML.

// Posts the page again (or the page targeturl) with the hidden fields PageAction and
// PageActionParameter, which HttpPage2 reads. A page without form0 (the details frame, whose
// content holds its own upload form) gets a form of copies of its named fields.
function Go(pageaction, pageactionparameter, targeturl, controllername, openrecordid) {
    var form = document.forms['form0'];
    if (!form) {
        form = document.createElement('form');
        form.method = 'post';
        $('input[name], select[name], textarea[name]').not('form input, form select, form textarea').each(function () {
            if ((this.type == 'radio' || this.type == 'checkbox') && !this.checked) return;
            $('<input type="hidden"/>').attr('name', this.name).val($(this).val()).appendTo(form);
        });
        $('<input type="hidden" name="PageAction"/>').appendTo(form);
        $('<input type="hidden" name="PageActionParameter"/>').appendTo(form);
        document.body.appendChild(form);
    }
    form.elements['PageAction'].value = pageaction || '';
    form.elements['PageActionParameter'].value = pageactionparameter || '';
    form.action = targeturl || '';
    form.submit();
}

function Action(pageaction, pageactionparameter, targeturl) {
    Go(pageaction, pageactionparameter, targeturl, '', '');
}

var site = {
    hideRightFrame: function () {
        $('body').addClass('norightframe');
    }
};
